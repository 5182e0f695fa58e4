namespace ObdaRix.Domain;

/// <summary>
/// Whether a transfer is prioritized: its own choice, or the link's default when none was made.
/// </summary>
public sealed class FileTransferPriority(FileTransferDefault linkDefault)
{
    /// <summary>
    /// Read on each IsPrioritized, so changing the link default changes undecided transfers.
    /// </summary>
    private FileTransferDefault linkDefault = linkDefault;

    private bool? chosen;

    /// <summary>The choice made, or the link's default when none was.</summary>
    public bool IsPrioritized => chosen ?? linkDefault.Prioritizes;

    /// <summary>Records the choice; none at all leaves it to the link's default.</summary>
    public void Choose(bool prioritized) => chosen = prioritized;
}
