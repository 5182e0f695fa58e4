/*
 * Mirrors the list of file transfers into an observable collection of rows keyed by transfer id,
 * so the rows on screen are kept and updated in place. Each row gets the cancel, clear and
 * prioritize callbacks, which it calls with its own id. On each Show, rows are matched by id
 * first, and then every row's texts, progress, buttons and priority are set from the matching
 * transfer.
 */
using System.Collections.ObjectModel;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Every file that is waiting or moving between the two computers.</summary>
public sealed class TransfersViewModel
{
    /// <summary>The Segoe Fluent icons for a document and a folder.</summary>
    private const string DocumentGlyph = "\uE8A5";
    private const string FolderGlyph = "\uE8B7";

    private readonly TransfersText text;
    /// <summary>
    /// Handed unchanged to every row this model makes.
    /// </summary>
    private readonly Action<int> cancel;
    private readonly Action<int> clear;
    private readonly Action<int, bool> prioritize;

    public TransfersViewModel(Words words, Action<int> cancel, Action<int> clear, Action<int, bool> prioritize)
    {
        this.cancel = cancel;
        this.clear = clear;
        this.prioritize = prioritize;
        text = words.Transfers;
        Rows = new ObservableCollection<TransferRowItem>();
    }

    public ObservableCollection<TransferRowItem> Rows { get; }

    public string Title => text.Title;

    /// <summary>Keeps the rows that are already shown, and changes only the amounts that have changed.</summary>
    public void Show(IReadOnlyList<FileTransferRow> rows)
    {
        // The loop below reaches Rows by the same index as rows, so it relies on this call leaving
        // both in the same order and count.
        KeyedItems.Sync(Rows, rows.Select(row => row.Id).ToList(), item => item.Id, index => Make(rows[index]));
        for (var index = 0; index < rows.Count; index++)
        {
            var row = rows[index];
            // Progress is done over total, clamped to 0..1: 150 bytes of 100 gives 1, and a total
            // of 0 gives 0. A failed transfer hides the bar but always keeps a Clear button; any
            // other transfer shows Cancel only when it can be cancelled.
            Rows[index].Show(text.RowTitle(row.Direction == FileTransferDirection.Upload, row.Name, row.DisplayName),
                Detail(row), row.Total.Bytes > 0 ? Math.Clamp((double)row.Done.Bytes / row.Total.Bytes, 0, 1) : 0,
                row.State is not FileTransferState.Failed,
                row.IsCancellable || row.State is FileTransferState.Failed,
                row.State is FileTransferState.Failed ? text.Clear : text.Cancel);
            Rows[index].ShowPriority(row.MayPrioritize, row.IsPrioritized,
                text.PriorityButton(row.IsPrioritized), text.PriorityHelp(row.IsPrioritized));
        }
    }

    /// <summary>
    /// The glyph is set once, when the row is made, and is not changed by later updates.
    /// </summary>
    private TransferRowItem Make(FileTransferRow row) =>
        new(row.Id, row.IsFolder ? FolderGlyph : DocumentGlyph, cancel, clear, prioritize);

    /// <summary>
    /// Any state not named here, which would include one actually moving, falls to the moving text
    /// with speed.
    /// </summary>
    private string Detail(FileTransferRow row) => row.State switch
    {
        FileTransferState.Failed failed => text.Failed(failed.Reason, row.DisplayName),
        FileTransferState.QueuedState => text.WaitingForSlot,
        FileTransferState.PausedState => text.Paused(row.Done, row.Total, row.IsPrioritized),
        FileTransferState.WaitingForDisplayState => text.WaitingForDisplay(row.Done, row.Total, row.DisplayName),
        _ => text.Moving(row.Done, row.Total, row.Speed, row.IsPrioritized, row.IsSlowedForPicture),
    };
}
