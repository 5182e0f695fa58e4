using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The recording window: its buttons, the player and trim controls, the notices about a failed or refused recording,
/// a fresh recording's file name, a file size, and the toolbar's clock.
/// </summary>
public sealed class RecordingText(TextCatalog text)
{
    /// <summary>
    /// Binary units: 1,536 bytes is 1.5 KB's worth and 1,048,576 bytes is one megabyte.
    /// </summary>
    private const long Kilobyte = 1024;
    private const long Megabyte = 1024 * 1024;

    public string Cancel => text.Get("common.cancel");
    public string Microphone => text.Get("mobile.controls.microphone");
    public string ComputerSound => text.Get("screenshots.computerSound");
    public string Video => text.Get("screenshots.formatVideo");
    public string Gif => text.Get("screenshots.formatGif");
    public string Record => text.Get("screenshots.record");
    public string Close => text.Get("screenshots.close");
    public string Save => text.Get("screenshots.save");
    public string SaveGif => text.Get("screenshots.saveGif");
    public string Copy => text.Get("menu.copy");

    /// <summary>The player's buttons.</summary>
    public string Share => text.Get("common.share");
    public string Play => text.Get("screenshots.play");
    public string Pause => text.Get("screenshots.pause");

    /// <summary>The trim handles and the playhead.</summary>
    public string TrimStart => text.Get("screenshots.trimStart");
    public string TrimEnd => text.Get("screenshots.trimEnd");
    public string Playhead => text.Get("screenshots.playhead");

    public string GifTooLong => text.Get("screenshots.gifTooLong");

    /// <summary>The delete confirmation, and its button.</summary>
    public string DeleteTitle => text.Get("screenshots.deleteRecordingTitle");
    public string Delete => text.Get("menu.delete");

    public string Failed => text.Get("screenshots.recordingFailed");
    public string SaveFailed => text.Get("screenshots.recordingSaveFailed");
    public string MicrophoneDenied => text.Get("screenshots.microphoneDeniedWindows");
    public string Ok => text.Get("screenshots.ok");

    /// <summary>A fresh recording's name, from its date and its time in the invariant culture.</summary>
    public string FileName(System.DateTime at) => text.Format("screenshots.fileNameRecordingWindows",
        at.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture),
        at.ToString("HHmmss", System.Globalization.CultureInfo.InvariantCulture));

    /// <summary>Bytes, in megabytes with a decimal from one megabyte on, otherwise in whole kilobytes rounded up
    /// (at least one).</summary>
    public string Size(ByteCount size)
    {
        // Exactly 1,048,576 bytes already shows as megabytes; one byte less shows as 1024 KB.
        if (size.Bytes >= Megabyte)
        {
            // Divided in floating point so the decimal survives, e.g. 1,572,864 bytes gives 1.5;
            // the catalog decides the rounding and separator.
            return text.Decimal(size.Bytes / (double)Megabyte, "unit.megabytes");
        }

        // Rounds up by adding 1,023 before the integer division: 1 byte gives 1 KB, 1,025 gives 2
        // KB. Max keeps zero bytes at 1 KB.
        return text.Spaced(text.Whole(System.Math.Max(1, (size.Bytes + Kilobyte - 1) / Kilobyte)), "unit.kilobytes");
    }

    /// <summary>The toolbar's clock, in the invariant culture.</summary>
    public static string Clock(System.TimeSpan shown) =>
        shown.ToString(shown >= System.TimeSpan.FromHours(1) ? "h\\:mm\\:ss" : "m\\:ss", System.Globalization.CultureInfo.InvariantCulture);
}
