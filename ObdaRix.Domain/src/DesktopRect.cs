namespace ObdaRix.Domain;

/// <summary>A rectangle in virtual desktop pixels; Y grows downward.</summary>
public readonly record struct DesktopRect(int X, int Y, int Width, int Height)
{
    public int Right => X + Width;

    public int Bottom => Y + Height;

    // Right and Bottom are exclusive.
    public bool Holds(DesktopPoint point) =>
        point.X >= X && point.X < Right
            && point.Y >= Y && point.Y < Bottom;

    /// <summary>
    /// Integer halves round toward zero, so a 5-pixel-wide window at X 0 has centre 2.
    /// </summary>
    public bool HoldsCentreOf(DesktopRect other) =>
        Holds(
            new DesktopPoint(
                other.X + (other.Width / 2),
                other.Y + (other.Height / 2)));

    /// <summary>The pixels the two share.</summary>
    public long OverlapArea(DesktopRect other)
    {
        // Negative or zero width or height means no shared pixels; long keeps large products from
        // overflowing int.
        var width = Math.Min(Right, other.Right) - Math.Max(X, other.X);
        var height = Math.Min(Bottom, other.Bottom) - Math.Max(Y, other.Y);

        return width <= 0 || height <= 0 ? 0 : (long)width * height;
    }
}
