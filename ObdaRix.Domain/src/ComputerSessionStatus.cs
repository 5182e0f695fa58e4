namespace ObdaRix.Domain;

/// <summary>
/// The sender's view of a display's session.
/// </summary>
public sealed record ComputerSessionStatus
{
    /// <param name="phase">Where the sender's session with this display stands.</param>
    /// <param name="offersContinueOverNetwork">Whether the display may keep playing after USB tethering ends.</param>
    /// <param name="showsProgress">Whether this session counts as busy for this computer's own tray item.
    /// Defaults to <see cref="ComputerSessionPhase.IsBusy"/>.</param>
    /// <param name="isCableBack">Whether tethering is back and the sender is retrying.</param>
    public ComputerSessionStatus(
        ComputerSessionPhase phase,
        bool offersContinueOverNetwork = false,
        bool? showsProgress = null,
        bool isCableBack = false)
    {
        this.Phase = phase;
        this.OffersContinueOverNetwork = offersContinueOverNetwork;
        // Busy is the default so that callers only pass this when a session should show progress
        // differently from its phase.
        this.ShowsProgress = showsProgress ?? phase.IsBusy;
        // Kept apart from the phase, which alone cannot say that an idle session is idle because
        // the cable came back.
        this.IsCableBack = isCableBack;
    }

    /// <summary>Where the sender's session with this display stands.</summary>
    public ComputerSessionPhase Phase { get; init; }

    /// <summary>Whether the display may keep playing after USB tethering ends.</summary>
    public bool OffersContinueOverNetwork { get; init; }

    /// <summary>Whether this session counts as busy for this computer's own tray item.</summary>
    public bool ShowsProgress { get; init; }

    /// <summary>Whether tethering is back and the sender is retrying — read as an idle,
    /// not-started phase. Carried separately because the senders do not forward why a
    /// session is idle.</summary>
    public bool IsCableBack { get; init; }
}
