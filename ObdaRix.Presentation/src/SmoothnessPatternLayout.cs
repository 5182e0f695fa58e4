using System;

namespace ObdaRix.Presentation;

// The layout of the smoothness pattern: lanes of shapes crossing the stage and a ticker.
// Every figure is taken at a tick rather than an elapsed time, so each motion advances
// exactly one step per frame.
public sealed record SmoothnessPatternLayout(double Width, double Height)
{
    public const int LaneCount = 5;
    public const int ShapesPerLane = 3;

    /// <summary>
    /// This is the tick rate that transitions per second are worked out against. A display drawing
    /// at another rate changes the real speed but not the figure.
    /// </summary>
    public const double TicksPerSecond = 60;
    public const double MaximumTransitionsPerSecond = 2.4;

    public const double TickerStep = 4;
    public const double TickerGap = 120;
    public const int TickerCopies = 4;

    // Each lane's share of the top rate.
    private static readonly double[] LaneSpeedShares = [0.45, 0.6, 0.75, 0.9, 1];

    // The shapes' side: a proportion of the height, clamped.
    public double ShapeSide { get => Math.Max(24, Math.Min(Height * 0.075, 140)); }

    /// <summary>
    /// Lanes are one and a half sides apart, leaving half a side clear between neighbouring rows.
    /// </summary>
    public double LaneSpacing { get => ShapeSide * 1.5; }

    /// <summary>
    /// Four spacings separate five lanes, and the last lane adds one shape's side. With a side of
    /// 54, that is 81 × 4 + 54 = 378.
    /// </summary>
    public double LanesHeight { get => LaneSpacing * (LaneCount - 1) + ShapeSide; }

    // How far a shape travels: across the width, and one side further.
    public double Travel { get => Width + ShapeSide; }

    // How far a lane moves each tick: a share of the travel, scaled by the lane's share.
    public double Step(int lane) => Travel * MaximumTransitionsPerSecond / 360
        * LaneSpeedShares[lane % LaneSpeedShares.Length];

    public double ShapeX(int lane, int shape, long tick)
    {
        // The shape's index places it a third of a travel from its neighbours.
        double start = Travel * shape / ShapesPerLane;
        // Negative ticks count as zero, and the modulo keeps the distance within one travel, so
        // the shape wraps round rather than running off.
        double passed = ((Math.Max(tick, 0) * Step(lane) + start) % Travel);

        // Even lanes go one way, odd lanes the other.
        return lane % 2 is 0 ? passed - ShapeSide : Width - passed;
    }

    /// <summary>
    /// Lane zero sits at the top, and each lane after it is one spacing lower.
    /// </summary>
    public double LaneY(int lane) => LaneSpacing * lane;

    // How many transitions a shape passes in a second at the assumed tick rate.
    public double TransitionsPerSecond(int lane)
        => Travel > 0 ? 6 * Step(lane) * TicksPerSecond / Travel : 0;

    // A ticker's offset at a tick; negative, since the ticker moves the other way.
    public static double TickerOffset(long tick, double period)
        => period > 0 ? -(Math.Max(tick, 0) * TickerStep % period) : 0;

    // The whole ticks elapsed.
    public static long Tick(TimeSpan elapsed)
        => Math.Max(0, (long)Math.Floor(elapsed.TotalSeconds * TicksPerSecond));

    // The frame a draw is for: the tick plus one.
    public static long FrameNumber(TimeSpan elapsed) => Tick(elapsed) + 1;
}
