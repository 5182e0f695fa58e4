namespace ObdaRix.Domain;

/// <summary>
/// A screen position in virtual-desktop coordinates.
/// </summary>
public readonly record struct DesktopPoint(int X, int Y);
