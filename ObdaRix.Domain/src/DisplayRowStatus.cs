namespace ObdaRix.Domain;

/// <summary>
/// What a display's row says: one computer's session, or how nothing could be fetched.
/// </summary>
public abstract record DisplayRowStatus
{
    /// <summary>
    /// The private constructor keeps Session and Blocked as the only kinds, so the checks below
    /// cover every case.
    /// </summary>
    private DisplayRowStatus()
    {
    }

    /// <summary>The current outcome of one computer's session.</summary>
    public sealed record Session(ComputerSessionPhase Phase) : DisplayRowStatus;

    /// <summary>The reason one poll could not stand.</summary>
    public sealed record Blocked(AccessBlock Block) : DisplayRowStatus;

    /// <summary>Whether the row still wants a verdict from its computer.</summary>
    public bool IsTrying => this is Session { Phase.IsTrying: true };

    /// <summary>Whether a session is established with the computer.</summary>
    public bool IsConnected => this is Session { Phase.IsConnected: true };

    /// <summary>
    /// Whether something is under way that an action here would hurt.
    /// </summary>
    public bool IsBusy => this is Session { Phase.IsBusy: true };

    /// <summary>Whether the row is a poll that could not stand.</summary>
    public bool IsBlocked => this is Blocked;

    /// <summary>
    /// What a session's phase says. A block is shown for any session that is not connected;
    /// a connected session shows its phase whatever the poll found.
    /// </summary>
    public static DisplayRowStatus From(ComputerSessionPhase phase, AccessBlock? block) => block switch
    {
        AccessBlock b when !phase.IsConnected => new Blocked(b),
        _ => new Session(phase),
    };

    /// <summary>
    /// What a session status says, for the caller that already holds one. A session whose
    /// cable is back is read as idle and not started.
    /// </summary>
    public static DisplayRowStatus From(ComputerSessionStatus status, AccessBlock? block) =>
        From(status.IsCableBack ? new ComputerSessionPhase.Idle(new IdleReason.NotStarted()) : status.Phase, block);
}
