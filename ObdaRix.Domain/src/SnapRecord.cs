namespace ObdaRix.Domain;

/// <summary>
/// What was learned about a window when it was snapped: where it was, where snapping put it, and whether it had been
/// maximised.
/// </summary>
public sealed record SnapRecord(
    nint Window,
    DesktopRect Before,
    DesktopRect Snapped,
    bool WasMaximised);
