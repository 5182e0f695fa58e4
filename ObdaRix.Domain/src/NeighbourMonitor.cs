namespace ObdaRix.Domain;

/// <summary>Which display lies in a direction from another.</summary>
public static class NeighbourMonitor
{
    /// <summary>The pixels allowed between non-overlapping screen edges.</summary>
    /// <remarks>
    /// Real layouts can differ by one pixel where they overlap.
    /// </remarks>
    public const int EdgeTolerance = 1;

    /// <summary>The closest screen lying in the given direction, or nothing if there is none.</summary>
    public static MonitorArea? Next(MonitorArea source, MoveDirection direction, IReadOnlyList<MonitorArea> monitors)
    {
        // Screens whose edges share some span come first, then the smallest gap, then the widest
        // shared span, then the nearest centre. A screen flush to the right but offset vertically
        // beats a closer diagonal one.
        return monitors
            .Where(monitor => monitor != source && Lies(monitor.Bounds, direction, source.Bounds))
            .Select(monitor => (monitor, rank: Rank(monitor.Bounds, source.Bounds, direction)))
            .OrderByDescending(candidate => candidate.rank.overlaps)
            .ThenBy(candidate => candidate.rank.gap)
            .ThenByDescending(candidate => candidate.rank.overlap)
            .ThenBy(candidate => candidate.rank.centre)
            .Select(candidate => candidate.monitor)
            .FirstOrDefault();
    }

    /// <summary>
    /// Up is the fallback arm, so any direction value other than Right, Left and Down is treated as
    /// Up.
    /// </summary>
    private static bool Lies(DesktopRect candidate, MoveDirection direction, DesktopRect current) => direction switch
    {
        MoveDirection.Right => candidate.X >= current.Right - EdgeTolerance,
        MoveDirection.Left => candidate.Right <= current.X + EdgeTolerance,
        MoveDirection.Down => candidate.Y >= current.Bottom - EdgeTolerance,
        _ => candidate.Bottom <= current.Y + EdgeTolerance,
    };

    /// <remarks>
    /// Monitor origins can be negative in either axis.
    /// Gap and overlap are measured along the two edges involved, so centres do not need convention-specific
    /// signs.
    /// </remarks>
    private static (bool overlaps, int gap, int overlap, long centre) Rank(
        DesktopRect candidate, DesktopRect current, MoveDirection direction)
    {
        // Gap is the distance between the facing edges; overlap is the shared span along those
        // edges, negative when they do not meet. For a source from 0 to 1920 wide and a candidate
        // at X 1920 spanning Y 200 to 1280 against 0 to 1080, gap is 0 and overlap is 880.
        var (gap, overlap) = direction switch
        {
            MoveDirection.Right => (candidate.X - current.Right, Math.Min(candidate.Bottom, current.Bottom) - Math.Max(candidate.Y, current.Y)),
            MoveDirection.Left => (current.X - candidate.Right, Math.Min(candidate.Bottom, current.Bottom) - Math.Max(candidate.Y, current.Y)),
            MoveDirection.Down => (candidate.Y - current.Bottom, Math.Min(candidate.Right, current.Right) - Math.Max(candidate.X, current.X)),
            _ => (current.Y - candidate.Bottom, Math.Min(candidate.Right, current.Right) - Math.Max(candidate.X, current.X)),
        };

        // Widened to long so the squared distance below cannot overflow int on large desktops.
        long centreX = candidate.X + candidate.Width / 2 - (current.X + current.Width / 2);
        long centreY = candidate.Y + candidate.Height / 2 - (current.Y + current.Height / 2);
        // A gap of minus one, allowed by the edge tolerance, counts as touching.
        return (overlap >= 0, Math.Max(gap, 0), overlap, (centreX * centreX) + (centreY * centreY));
    }
}
