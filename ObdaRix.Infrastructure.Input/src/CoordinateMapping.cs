using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// The sums where desktop coordinates meet the coordinate space SendInput uses,
/// and where a moved cursor may rest.
/// </summary>
internal static class CoordinateMapping
{
    private const long NormalizedRange = 65536;

    /// <summary>
    /// An extent of zero or less gives 0 rather than dividing by zero.
    /// </summary>
    public static int Normalize(int value, int origin, int extent)
    {
        if (extent <= 0)
        {
            return 0;
        }

        // SendInput's NORMALIZED space: 0..65535 maps from edge to last pixel.
        return (int)Math.Clamp(((2L * (value - origin)) + 1) * NormalizedRange / (2L * extent), 0, NormalizedRange - 1);
    }

    /// <summary>
    /// Holds the point on the area's last pixels.
    /// </summary>
    public static DesktopPoint HeldOn(DesktopPoint point, DesktopRect area) =>
        new(
            Math.Clamp(point.X, area.X, area.Right - 1),
            Math.Clamp(point.Y, area.Y, area.Bottom - 1));

    /// <summary>
    /// Holds the aim on the monitor that the step from the start to the aim
    /// stands on last. Null when there is no monitor.
    /// </summary>
    public static DesktopPoint? HeldOnPath(
        DesktopPoint from,
        DesktopPoint aim,
        IReadOnlyList<DesktopRect> monitors)
    {
        // Negative, so a step that stands on a monitor only at its very start still counts.
        DesktopRect? last = null;
        var lastAt = -1.0;

        foreach (var monitor in monitors)
        {
            // Ties keep the monitor listed first, since only a strictly later moment replaces it.
            if (LastMomentOn(monitor, from, aim) is { } at && at > lastAt)
            {
                last = monitor;
                lastAt = at;
            }
        }

        // An aim whose step crosses no monitor is held on the nearest one.
        last ??= monitors.Count > 0
            ? monitors.MinBy(monitor => Distance(HeldOn(aim, monitor), aim))
            : null;

        // With an empty monitor list the result is null.
        return last is { } held ? HeldOn(aim, held) : null;
    }

    /// <summary>
    /// The last fraction of the step from the start to the aim that stands on
    /// the area, or null when the step misses the area.
    /// </summary>
    private static double? LastMomentOn(DesktopRect area, DesktopPoint from, DesktopPoint aim)
    {
        var first = 0.0;
        var last = 1.0;

        // Narrows the step to the moments one coordinate stays within its extent (Liang–Barsky).
        bool Narrow(int start, int end, int low, int high)
        {
            // A coordinate that does not move stays inside for the whole step or never.
            if (start == end)
            {
                return low <= start && start <= high;
            }

            // Both bounds are inclusive pixel edges, Right - 1 and Bottom - 1, matching HeldOn.
            var a = (low - (double)start) / (end - start);
            var b = (high - (double)start) / (end - start);
            (a, b) = a <= b ? (a, b) : (b, a);
            first = Math.Max(first, a);
            last = Math.Min(last, b);
            // An empty interval means the step misses the area.
            return first <= last;
        }

        return Narrow(from.X, aim.X, area.X, area.Right - 1) &&
            Narrow(from.Y, aim.Y, area.Y, area.Bottom - 1)
            ? last
            : null;
    }

    private static double Distance(DesktopPoint a, DesktopPoint b) =>
        Math.Sqrt(Math.Pow(a.X - (double)b.X, 2) + Math.Pow(a.Y - (double)b.Y, 2));
}
