namespace ObdaRix.Domain;

/// <summary>
/// Where the capture chrome sits at its natural good place — the column
/// BESIDE-RIGHT of the crop, the bar BELOW its right edge — flipping to the
/// left or above (keeping the perpendicular start) when the natural place
/// overruns the display, and always clamped fully onto it.
/// </summary>
public static class ChromePlacement
{
    public const double Gap = 8;

    public static (ScreenPoint Column, ScreenPoint Bar) Place(
        ScreenRect crop, ScreenSize screen, ScreenSize column, ScreenSize bar)
    {
        // Beside-right first; when that overruns, beside-left; when both overrun, inside the
        // crop's right edge. For a crop ending at 1800 on a 1920 screen with a 200-wide column,
        // 1808+200 > 1920, so the left side is tried.
        double x = crop.Right + Gap + column.Width <= screen.Width
            ? crop.Right + Gap
            : crop.X - Gap - column.Width >= 0
                ? crop.X - Gap - column.Width
                : crop.Right - Gap - column.Width;
        double y = crop.Bottom + Gap + bar.Height <= screen.Height
            ? crop.Bottom + Gap
            : crop.Y - Gap - bar.Height >= 0
                ? crop.Y - Gap - bar.Height
                : crop.Bottom - Gap - bar.Height;
        // The column keeps the crop's top and the bar keeps the crop's right edge, each then
        // clamped; a panel larger than the screen is pinned at 0.
        return (new ScreenPoint(Fit(x, column.Width, screen.Width), Fit(crop.Y, column.Height, screen.Height)),
                new ScreenPoint(Fit(crop.Right - bar.Width, bar.Width, screen.Width), Fit(y, bar.Height, screen.Height)));
    }

    /// <summary>
    /// Clamps the start into 0 … room − length, falling back to 0 when the panel is longer than the
    /// room.
    /// </summary>
    private static double Fit(double start, double length, double room) =>
        Math.Clamp(start, 0, Math.Max(0, room - length));
}
