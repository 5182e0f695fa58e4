namespace ObdaRix.Domain;

/// <summary>
/// Where the controls that end a recording go: just outside what is recorded,
/// or — if no side has the room — on another monitor, or inside, on the middle
/// of the bottom edge.
/// </summary>
public static class RecordingControlsPlacement
{
    private const double Gap = 8;

    /// <summary>Their distance up from the work area's bottom on another monitor.</summary>
    private const double Lift = 24;

    /// <summary>
    /// Where a control bar of size <paramref name="panel"/> (in points) goes for
    /// <paramref name="recorded"/> (in pixels).
    ///
    /// On the recorded rectangle's monitor, found among <paramref name="monitors"/>:
    /// just outside it, centred on it, on whichever side — below the bottom edge,
    /// above the top, right, left — still fits the work area. Otherwise at the
    /// bottom of another monitor's work area, centred, the main one first; with no
    /// other monitor, just inside the recorded rectangle's bottom edge.
    /// </summary>
    public static DesktopRect Place(DesktopRect recorded, ScreenSize panel, IReadOnlyList<MonitorArea> monitors)
    {
        MonitorArea? home = WindowGeometry.MonitorOf(recorded, monitors);
        if (home is not null)
        {
            // Points are 1/96 inch, so at 144 DPI the 8-point gap becomes 12 pixels.
            int gap = Points(Gap, home);

            if (Beside(recorded, Pixels(panel, home), gap, home.WorkArea) is { } outside)
                return outside;
        }

        // The main monitor, the one holding the origin, is tried first among the others.
        MonitorArea? monitor = monitors.Where(monitor => monitor != home)
            .OrderBy(monitor => IsMain(monitor) ? 0 : 1).FirstOrDefault();

        if (monitor is null)
        {
            // With one monitor and no room outside, the controls are laid over the recorded area
            // rather than left out.
            if (home is not null) return Inside(recorded, Pixels(panel, home), Points(Gap, home), home.WorkArea);
            throw new ArgumentException("There is no monitor.", nameof(monitors));
        }

        PixelSize size = Pixels(panel, monitor);
        DesktopRect work = monitor.WorkArea;
        return new DesktopRect(
            work.X + (work.Width - size.Width) / 2,
            work.Bottom - Points(Lift, monitor) - size.Height,
            size.Width,
            size.Height);
    }

    /// <summary>
    /// The side of <paramref name="recorded"/> to sit on — centred on it, with a
    /// <paramref name="gap"/> to its edge — whose rectangle still fits in the
    /// monitor's <paramref name="work"/> area, or <c>null</c> when no side does.
    /// </summary>
    private static DesktopRect? Beside(DesktopRect recorded, PixelSize size, int gap, DesktopRect work)
    {
        // The centred position is clamped to the work area, so a recording near an edge moves the
        // bar along it rather than failing the fit.
        int left = Clamp(recorded.X + (recorded.Width - size.Width) / 2, work.X, work.Right - size.Width);
        int centredTop = Clamp(recorded.Y + (recorded.Height - size.Height) / 2, work.Y, work.Bottom - size.Height);

        // Sides are tried in order below, above, right, left; the first that fits wins.
        return
        (
            from side in new[]
            {
                new DesktopRect(left, recorded.Bottom + gap, size.Width, size.Height),
                new DesktopRect(left, recorded.Y - gap - size.Height, size.Width, size.Height),
                new DesktopRect(recorded.Right + gap, centredTop, size.Width, size.Height),
                new DesktopRect(recorded.X - gap - size.Width, centredTop, size.Width, size.Height),
            }
            where Holds(work, side)
            select (DesktopRect?)side
        ).FirstOrDefault();
    }

    /// <summary>
    /// At the bottom of <paramref name="recorded"/>'s visible part, centred on it
    /// horizontally, kept inside the work area.
    /// </summary>
    private static DesktopRect Inside(DesktopRect recorded, PixelSize size, int gap, DesktopRect work)
    {
        int left = Clamp(recorded.X + (recorded.Width - size.Width) / 2, work.X, work.Right - size.Width);
        // The bottom is taken from the part of the recorded area that is on screen, so the bar
        // stays visible.
        int top = Clamp(Math.Min(recorded.Bottom, work.Bottom) - gap - size.Height, work.Y, work.Bottom - size.Height);

        return new DesktopRect(left, top, size.Width, size.Height);
    }

    /// <summary>Whether <paramref name="inner"/> lies inside <paramref name="outer"/>.</summary>
    private static bool Holds(DesktopRect outer, DesktopRect inner)
        => inner.X >= outer.X && inner.Y >= outer.Y && inner.Right <= outer.Right && inner.Bottom <= outer.Bottom;

    /// <summary>Whether a monitor is the one at the origin — the system's main screen.</summary>
    private static bool IsMain(MonitorArea monitor) => monitor.Bounds.Holds(new DesktopPoint(0, 0));

    /// <summary><paramref name="value"/> pinned between <paramref name="low"/> and <paramref name="high"/>.</summary>
    private static int Clamp(int value, int low, int high) => Math.Max(low, Math.Min(value, high));

    /// <summary>A panel of size <paramref name="panel"/> — in points — at that monitor's scale, in pixels.</summary>
    private static PixelSize Pixels(ScreenSize panel, MonitorArea monitor)
        => new(
            (int)Math.Ceiling(panel.Width * monitor.Dpi / 96),
            (int)Math.Ceiling(panel.Height * monitor.Dpi / 96));

    /// <summary>A distance in points, as that monitor's pixels.</summary>
    private static int Points(double points, MonitorArea monitor)
        => (int)Math.Round(points * monitor.Dpi / 96);
}
