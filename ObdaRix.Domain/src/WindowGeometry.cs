namespace ObdaRix.Domain;

/// <summary>
/// Geometry for placing windows on monitors.
/// </summary>
public static class WindowGeometry
{
    /// <summary>
    /// How many pixels an edge may differ and still count as no change.
    /// </summary>
    public const int Tolerance = 2;

    /// <summary>
    /// The monitor holding the centre of <paramref name="window" />.
    /// </summary>
    /// <remarks>
    /// Where no monitor holds the centre, the one with the largest overlap;
    /// <c>null</c> when the window overlaps none.
    /// </remarks>
    public static MonitorArea? MonitorOf(
        DesktopRect window,
        IReadOnlyList<MonitorArea> monitors)
    {
        // First monitor in list order wins if bounds overlap and several hold the centre.
        var holding = monitors.FirstOrDefault(
            monitor => monitor.Bounds.HoldsCentreOf(window));

        if (holding is not null)
            return holding;

        // MaxBy on an empty sequence gives null for this reference type, which is the no-overlap
        // result.
        return monitors
            .Where(monitor => monitor.Bounds.OverlapArea(window) > 0)
            .MaxBy(monitor => monitor.Bounds.OverlapArea(window));
    }

    /// <summary>
    /// <paramref name="frame" />, moved to lie inside
    /// <paramref name="area" />.
    /// </summary>
    /// <remarks>
    /// A frame wider or taller than the area is shrunk to its size.
    /// </remarks>
    public static DesktopRect Clamp(DesktopRect frame, DesktopRect area)
    {
        // Size is capped first so area.Right - width never lies left of area.X.
        var width = Math.Min(frame.Width, area.Width);
        var height = Math.Min(frame.Height, area.Height);

        return new DesktopRect(
            Math.Min(Math.Max(frame.X, area.X), area.Right - width),
            Math.Min(Math.Max(frame.Y, area.Y), area.Bottom - height),
            width,
            height);
    }

    /// <summary>
    /// Whether every edge of the two rects is within <see cref="Tolerance" />.
    /// </summary>
    public static bool IsClose(DesktopRect left, DesktopRect right) =>
        Math.Abs(left.X - right.X) <= Tolerance
            && Math.Abs(left.Y - right.Y) <= Tolerance
            && Math.Abs(left.Right - right.Right) <= Tolerance
            && Math.Abs(left.Bottom - right.Bottom) <= Tolerance;

    /// <summary>
    /// Whether <paramref name="frame" /> is already the <paramref name="wanted" />
    /// size, whatever its position.
    /// </summary>
    public static bool HasSize(DesktopRect frame, DesktopRect wanted) =>
        Math.Abs(frame.Width - wanted.Width) <= Tolerance
            && Math.Abs(frame.Height - wanted.Height) <= Tolerance;

    /// <summary>
    /// <paramref name="window" /> as it lands on
    /// <paramref name="target" />, after being on
    /// <paramref name="source" />.
    /// </summary>
    /// <remarks>
    /// A window filling the source work area fills the target's. Any other
    /// window is scaled by the monitors' DPI, capped at the target work
    /// area, and keeps its relative position in the free space around it.
    /// </remarks>
    public static DesktopRect Shifted(
        DesktopRect window,
        MonitorArea source,
        MonitorArea target)
    {
        var from = source.WorkArea;

        var to = target.WorkArea;

        // Checked before scaling, so a filled window fills the target exactly instead of being
        // scaled and rounded.
        if (IsClose(window, from))
            return to;

        // Scaled by target over source DPI: 800 pixels from 96 to 144 DPI gives 1200, then capped
        // at the target width.
        var width = Math.Min(Scaled(window.Width, target.Dpi, source.Dpi), to.Width);
        var height = Math.Min(Scaled(window.Height, target.Dpi, source.Dpi), to.Height);

        return new DesktopRect(
            to.X + Share(to.Width - width, window.X - from.X, from.Width - window.Width),
            to.Y + Share(to.Height - height, window.Y - from.Y, from.Height - window.Height),
            width,
            height);
    }

    /// <summary>
    /// Maps the offset's fraction of source free room onto target free room: offset 100 of 400
    /// free, with 1000 free on the target, gives 250.
    /// </summary>
    private static int Share(int targetFree, int offset, int sourceFree)
    {
        // No room on the target pins the window to the work area's near edge.
        if (targetFree <= 0)
            return 0;

        // A window that left no free room on its monitor has no relative
        // position, so it is centred.
        if (sourceFree <= 0)
            return targetFree / 2;

        // Clamped so a window partly outside its work area still lands inside the target's.
        var share = (double)offset / sourceFree;

        return (int)Math.Round(
            Math.Clamp(share, 0, 1) * targetFree,
            MidpointRounding.AwayFromZero);
    }

    private static int Scaled(int length, int targetDpi, int sourceDpi) =>
        sourceDpi > 0 && targetDpi > 0
            ? (int)Math.Round(
                (double)length * targetDpi / sourceDpi,
                MidpointRounding.AwayFromZero)
            : length;
}
