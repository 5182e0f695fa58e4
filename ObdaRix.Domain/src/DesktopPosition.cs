namespace ObdaRix.Domain;

/// <summary>
/// A position on the desktop, in desktop points.
/// </summary>
public readonly record struct DesktopPosition(double X, double Y)
{
    /// <summary>Straight-line distance to <paramref name="other"/>, in desktop points.</summary>
    public double DistanceTo(DesktopPosition other) => double.Hypot(other.X - X, other.Y - Y);
}
