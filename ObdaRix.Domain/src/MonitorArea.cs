namespace ObdaRix.Domain;

/// <summary>One monitor, in virtual desktop pixels.</summary>
/// <remarks>
/// <see cref="Bounds" /> is the whole monitor, <see cref="WorkArea" /> the
/// part left for windows, and <see cref="Dpi" /> its scale, used when a
/// window moves between monitors.
/// </remarks>
public sealed record MonitorArea(
    DesktopRect Bounds,
    DesktopRect WorkArea,
    int Dpi);
