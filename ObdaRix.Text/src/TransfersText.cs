/*
 * Builds the transfer window's texts from TextCatalog keys: titles, button labels, progress lines
 * and failure messages. Progress lines join sizes formatted by Size, an optional speed and an
 * optional state note. Sizes pick kilobytes, megabytes or gigabytes by binary thresholds.
 */
using ObdaRix.Domain;

namespace ObdaRix.Text;

public sealed class TransfersText
{
    private const long Kilobyte = 1024L;
    private const long Megabyte = 1048576L;
    private const long Gigabyte = 1073741824L;

    private TextCatalog text;

    public TransfersText(TextCatalog text) => this.text = text;

    public string Title => text.Get("win.transfers.title");

    public string Show => text.Get("win.transfers.show");

    public string Cancel => text.Get("win.transfers.cancel");

    public string Clear => text.Get("win.transfers.clear");

    public string WaitingForSlot => text.Get("win.transfers.waitingForSlot");

    public string PriorityButton(bool isPrioritized) => text.Get(isPrioritized ? "transfers.unprioritize" : "transfers.prioritize");

    public string PriorityHelp(bool isPrioritized) => text.Get(isPrioritized ? "transfers.unprioritizeHelp" : "transfers.prioritizeHelp");

    /// <summary>
    /// Upload picks the copyingTo pattern, else copyingFrom; name and display fill arguments 0 and
    /// 1.
    /// </summary>
    public string RowTitle(bool isUpload, string name, string display) => text.Format(isUpload ? "win.transfers.copyingTo" : "win.transfers.copyingFrom", name, display);

    /// <summary>
    /// With a speed, the line also shows it. A prioritized transfer is noted as prioritized even
    /// when slowed, and the note is attached through format.dashed.
    /// </summary>
    public string Moving(ByteCount done, ByteCount total, ByteCount? speed, bool isPrioritized, bool isSlowed)
    {
        var line = speed is { } bytes
            ? text.Format("win.transfers.progressSpeed", Size(done), Size(total), Speed(bytes))
            : text.Format("win.transfers.progress", Size(done), Size(total));

        var state = isPrioritized ? "transfers.state.prioritized" : isSlowed ? "transfers.state.yielding" : null;
        return state is null ? line : text.Format("format.dashed", line, text.Get(state));
    }

    /// <summary>
    /// Always appends a paused note, using its prioritized form when prioritized.
    /// </summary>
    public string Paused(ByteCount done, ByteCount total, bool isPrioritized)
        => text.Format("format.dashed",
            text.Format("win.transfers.progress", Size(done), Size(total)),
            text.Get(isPrioritized ? "transfers.state.pausedPrioritized" : "transfers.state.paused"));

    public string WaitingForDisplay(ByteCount done, ByteCount total, string display) => text.Format("win.transfers.waitingForDisplay", Size(done), Size(total), display);

    public string Size(ByteCount size)
    {
        var bytes = size.Bytes;
        // Under 1 MiB shows whole kilobytes, rounded up and at least 1, so 0 bytes shows 1 and
        // 1,048,575 bytes shows 1,024. Larger sizes go through Decimal in megabytes or gigabytes,
        // so 5,242,880 bytes gives 5.
        return bytes < Megabyte ? text.Spaced(text.Whole(Math.Max(1, (size.Bytes + Kilobyte - 1) / Kilobyte)), "unit.kilobytes")
            : bytes < Gigabyte ? text.Decimal(size.Bytes / (double)Megabyte, "unit.megabytes")
            : text.Decimal(size.Bytes / (double)Gigabyte, "win.unit.gigabytes");
    }

    public string Failed(FileTransferFailure reason, string display)
    {
        // Known reasons name the display; any other reason gets one general text without it.
        return reason switch
        {
            FileTransferFailure.Disconnected => text.Format("win.transfers.failedDisconnected", display),
            FileTransferFailure.NoSpace => text.Format("win.transfers.failedNoSpace", display),
            FileTransferFailure.TooLarge => text.Format("win.transfers.failedTooLarge", display),
            FileTransferFailure.Denied => text.Format("win.transfers.failedDenied", display),
            FileTransferFailure.Changed => text.Format("win.transfers.failedChanged", display),
            _ => text.Get("win.transfers.failedOther")
        };
    }

    /// <summary>
    /// The per-second text wraps the same size units that Size chooses.
    /// </summary>
    public string Speed(ByteCount perSecond) => text.Format("win.transfers.perSecond", Size(perSecond));
}
