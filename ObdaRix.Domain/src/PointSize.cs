namespace ObdaRix.Domain;

/// <summary>
/// A window size, in points.
/// </summary>
/// <remarks>
/// Platform window APIs work in points: the coordinate system Avalonia uses too, independent of
/// <see cref="BackingScale"/>.
/// Carrying these as <see cref="PixelSize"/> mixes the two up, and on a Retina display it makes the window half the
/// size it should be.
/// </remarks>
public readonly record struct PointSize(int Width, int Height)
{
    /// <summary>Nothing at all.</summary>
    public static readonly PointSize Zero = new(0, 0);

    /// <summary>Whether there is anything to show.</summary>
    public bool IsEmpty => Width <= 0 || Height <= 0;
}
