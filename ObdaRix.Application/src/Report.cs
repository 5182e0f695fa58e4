using System.Collections.Generic;
using System.Collections.Immutable;

namespace ObdaRix.Application;

/// <summary>
/// What the display's picture means for the file transfers: whether it is linked or held, the budget of the link, and whether transfers are prioritized by default.
/// </summary>
internal sealed record FilesPicture(
    bool IsLinked,
    bool IsHeld,
    Domain.FilesLinkBudget Budget,
    bool PrioritizesByDefault)
{
    /// <summary>
    /// The explicit init properties let a copy made with a with-expression change one field of the
    /// picture.
    /// </summary>
    public bool IsLinked { get; init; } = IsLinked;
    public bool IsHeld { get; init; } = IsHeld;
    public Domain.FilesLinkBudget Budget { get; init; } = Budget;
    public bool PrioritizesByDefault { get; init; } = PrioritizesByDefault;
}

/// <summary>
/// The identity pinned for the connection, and how to pin a new one.
/// </summary>
internal sealed record FilesTrust(ConnectionIdentity Pinned, System.Action<ConnectionIdentity> Pin);

/// <summary>
/// One upload waiting to start: its source, its transfer number, the batch it belongs to, since a file dropped on its own has none, and its priority.
/// </summary>
internal sealed record QueuedUpload(IFileUpload Source, int Transfer, int? Batch, Domain.FileTransferPriority Priority)
{
    /// <summary>Whether this upload, queued on its own, may be given up without being started: a batch is given as a whole, not by its files.</summary>
    public bool IsCancellable => Batch is null;
}

/// <summary>
/// The per-connection state of the files topic: one entry per link.
/// </summary>
internal sealed class FilesRoute
{
    /// <summary>The link's name as kept by the connectivity engine.</summary>
    public string? Name { get; set; }
    public EngineSession? Connection { get; set; }
    public Domain.LinkKind Link { get; set; }
    public bool OffersFiles { get; set; }
    public bool IsTouchDisplay { get; set; }
    public bool IsSharing { get; set; }
    public FilesPicture? Picture { get; set; }
    public FilesTrust? Trust { get; set; }
    public FilesConnection? Files { get; set; }
    /// <summary>
    /// Null until a files connection sets it.
    /// </summary>
    public long? Epoch { get; set; }
    public string? Access { get; set; }
    public bool IsDenied { get; set; }
    public bool WasNotShared { get; set; }
    public FilesAskTrigger? PendingAsk { get; set; }
    public bool IsIdentityChanged { get; set; }
    public bool HasFailed { get; set; }
    public bool IsLocationRefused { get; set; }
    /// <summary>
    /// Uploads wait here in arrival order until a link can start them; they survive a lost link.
    /// </summary>
    public Queue<QueuedUpload> Uploads { get; } = new();
    public Domain.FileTransferBatches Batches { get; } = new();
    public Domain.FileTransferDefault LinkDefault { get; } = new();
    public Dictionary<int, FileLocation> BatchFolders { get; } = new();
    public List<Domain.FileTransferSample> EndedTransfers { get; } = new();
    /// <summary>
    /// True while anything is queued, recorded as ended, batched or running on the files
    /// connection, so ended samples alone keep the route counted as busy.
    /// </summary>
    public bool HasTransfers => Uploads.Count > 0 || EndedTransfers.Count > 0 || !Batches.IsEmpty || (Files?.HasTransfers ?? false);

    /// <summary>
    /// The arms are tried in order, so a missing connection outranks everything, then a display
    /// without files, then a changed identity, then a denial, before the display's own answer is
    /// read; an answer of "notShared" reads as awaiting approval while a files connection is still
    /// open.
    /// </summary>
    public Domain.DisplayFilesState State => (Connection, OffersFiles, IsIdentityChanged, IsDenied, Access) switch
    {
        (null, _, _, _, _) => Domain.DisplayFilesState.NotConnected,
        (not null, false, _, _, _) => Domain.DisplayFilesState.DisplayNeedsUpdate,
        (not null, _, true, _, _) => Domain.DisplayFilesState.IdentityChanged,
        (not null, _, _, true, _) => Domain.DisplayFilesState.Denied,
        (not null, _, _, _, "allowed") => Domain.DisplayFilesState.Available,
        (not null, _, _, _, "awaitingApproval") => Domain.DisplayFilesState.AwaitingApproval,
        (not null, _, _, _, "notShared") => Files is not null
            ? Domain.DisplayFilesState.AwaitingApproval
            : HasFailed ? Domain.DisplayFilesState.Failed : Domain.DisplayFilesState.NotShared,
        (not null, _, _, _, _) when HasFailed => Domain.DisplayFilesState.Failed,
        (not null, _, _, _, _) when Files is not null || IsSharing => Domain.DisplayFilesState.NotConnected,
        _ => Domain.DisplayFilesState.NotShared
    };

    /// <summary>
    /// The link is gone: its connection and the state the display answered with. The pinned pair and the uploads stay; the next link brings them back.
    /// </summary>
    public void Lost()
    {
        // Only the connection and what the display answered are cleared; denial, the pending ask,
        // a changed identity and the queues stay for the next link.
        Connection = null;
        Picture = null;
        Access = null;
        HasFailed = false;
        IsLocationRefused = false;
        IsSharing = false;
    }
}
