using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// Times on the trim strip and the x positions they are drawn at: zero lies at the inset, the
/// duration at the width less the inset.
/// </summary>
public struct RecordingTimeline(TimeSpan duration, double width, double inset)
{
    public TimeSpan Duration { get; } = duration;

    public double Width { get; set; } = width;

    public double Inset { get; } = inset;

    private readonly double Span => Math.Max(0, Width - 2 * Inset);

    public readonly double X(TimeSpan time) =>
        Duration <= TimeSpan.Zero ? Inset : Inset + Span * (time / Duration);

    /// <summary>The time under x, kept between zero and the duration.</summary>
    public readonly TimeSpan Time(double x)
    {
        if (Span <= 0 || Duration <= TimeSpan.Zero) return TimeSpan.Zero;
        return Duration * Math.Clamp((x - Inset) / Span, 0, 1);
    }

    /// <summary>The part within reach of x, the nearest first; bare track when none is.</summary>
    public readonly TimelinePart Hit(double x, ClipRange range, TimeSpan playhead, double reach)
    {
        var timeline = this;
        var nearest = new[] { (TimelinePart.Playhead, playhead), (TimelinePart.Start, range.Start), (TimelinePart.End, range.End) }
            .Select(part => (Part: part.Item1, Distance: Math.Abs(timeline.X(part.Item2) - x)))
            .MinBy(part => part.Distance);
        return nearest.Distance <= reach ? nearest.Part : TimelinePart.Track;
    }

    /// <summary>The range with its start moved to time, kept at least shortest before the end.</summary>
    public readonly ClipRange WithStart(ClipRange range, TimeSpan time, TimeSpan shortest)
    {
        var latest = range.End - shortest;
        var start = time > latest ? latest : time;
        return range with { Start = start < TimeSpan.Zero ? TimeSpan.Zero : start };
    }

    /// <summary>The range with its end moved to time, kept at least shortest after the start.</summary>
    public readonly ClipRange WithEnd(ClipRange range, TimeSpan time, TimeSpan shortest)
    {
        var earliest = range.Start + shortest;
        var end = time < earliest ? earliest : time;
        return range with { End = end > Duration ? Duration : end };
    }
}
