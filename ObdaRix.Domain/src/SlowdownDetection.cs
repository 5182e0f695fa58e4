using System;

namespace ObdaRix.Domain;

/// <summary>
/// One tick's view of the streaming link. Carries no conclusion, only what the link reported by
/// itself (its senders' own tally), which makes the sample a value that can be recorded and
/// replayed unchanged.
/// </summary>
/// <remarks>
/// The delay figures are trusted only once more than <see cref="SparseFrames"/> frames were
/// sent in the tick: below that, the percentiles are a statistic of a few outliers.
/// </remarks>
public sealed record SlowdownSample(
    int FramesSent, int LinkBusySkips,
    TimeSpan? WireMedian, TimeSpan? WirePercentile95,
    bool IsIdle)
{
    /// <summary>Reports at or below which a tick carries no evidence, and frames at or below
    /// which <see cref="WireMedian"/> and the 95th percentile are not trusted.</summary>
    public const int SparseFrames = 20;

    /// <summary>Enough reports, sent or skipped, while not idle, to judge the link at all.</summary>
    public bool CarriesEvidence => !IsIdle && FramesSent + LinkBusySkips > SparseFrames;

    /// <summary>Enough frames actually sent for the delay percentiles to be trusted; skipped
    /// frames carry no delay.</summary>
    public bool CarriesDelayEvidence => CarriesEvidence && FramesSent > SparseFrames;
    /// <summary>
    /// Zero reports give a share of 0, not a division by zero.
    /// </summary>
    public double LinkBusyShare
    {
        get
        {
            var total = FramesSent + LinkBusySkips;
            return total <= 0 ? 0 : LinkBusySkips / (double)total;
        }
    }
}

/// <summary>
/// Judges the streaming link from the reports of each tick, and turns a judgement already
/// reached into one offer.
///
/// Two readings: the link cannot take the frames (the share of sends it refused), or the
/// delays on the wire have risen above their calm values.
/// </summary>
public sealed partial class SlowdownDetector
{
    /// <summary>How many reports in a row must carry the same reading before it is believed; a
    /// link hovering around the line would otherwise offer its suggestion on and off.</summary>
    public const int SustainedReports = 3;

    /// <summary>Share of a tick's reports the link refused, at or above which the link reads as
    /// congested.</summary>
    public const double LinkBusyShareLimit = 0.1;

    /// <summary>The rise of the reported median over its calm value that, together with
    /// <see cref="CongestionPercentile95Rise"/>, reads as congestion.</summary>
    public static readonly TimeSpan CongestionMedianRise = TimeSpan.FromMilliseconds(10);

    /// <summary>The rise of the reported 95th percentile over its calm value that, together
    /// with <see cref="CongestionMedianRise"/>, reads as congestion.</summary>
    public static readonly TimeSpan CongestionPercentile95Rise = TimeSpan.FromMilliseconds(20);

    /// <summary>The rise of the reported 95th percentile over its calm value that, without
    /// congestion, reads as stalls.</summary>
    public static readonly TimeSpan StallPercentile95Rise = TimeSpan.FromMilliseconds(30);

    /// <summary>
    /// Fixed at construction; a new quality or link needs a new detector, so the calm baselines
    /// never mix levels.
    /// </summary>
    private QualityLevel level;
    private LinkKind link;
    private TimeSpan? calmMedian;
    private TimeSpan? calmPercentile95;
    /// <summary>
    /// Null until the first sample that yields a reading, so that first reading always starts a run
    /// of one.
    /// </summary>
    private Reading? lastReading;
    private int readingsInARow;

    public SlowdownDetector(QualityLevel level, LinkKind link)
    {
        this.level = level;
        this.link = link;
    }

    /// <summary>The quality being judged.</summary>
    public QualityLevel Level => level;

    /// <summary>The link being judged.</summary>
    public LinkKind Link => link;

    /// <summary>Whether the link has been judged congested for
    /// <see cref="SustainedReports"/> reports running.</summary>
    public bool IsSlower { get; private set; }

    /// <summary>Whether the link has been judged stalled in the same way.</summary>
    public bool SeesStalls { get; private set; }

    /// <summary>The offer this state stands for: one level down from the one being judged, or
    /// nothing. A cheaper encoder is no help to a link reported merely being stalled, so that
    /// reading is never offered to go lower.</summary>
    public QualitySuggestion? Suggestion =>
        IsSlower && QualityLevels.Lower(level) is { } lower
            ? new QualitySuggestion.SwitchDown(lower)
            : null;

    /// <summary>Takes one tick's report and returns the state's current offer.</summary>
    public QualitySuggestion? Observe(SlowdownSample sample)
    {
        // Lossless is judged by speed tests elsewhere, and samples without evidence neither reset
        // the run nor move the baselines.
        if (QualityLevels.IsLossless(level) || ReadingOf(sample) is not { } reading)
        {
            return Suggestion;
        }

        // The delays are measured against their lowest values seen while calm.
        if (reading == Reading.Calm)
        {
            // The baselines only ever fall, so a link that settles at a higher calm delay keeps
            // being compared with its earlier best.
            calmMedian = Lower(calmMedian, sample.WireMedian);
            calmPercentile95 = Lower(calmPercentile95, sample.WirePercentile95);
        }

        // Capped at SustainedReports so the count cannot overflow over a long steady run; a
        // different reading restarts it at 1.
        readingsInARow = reading == lastReading ? Math.Min(readingsInARow + 1, SustainedReports) : 1;
        lastReading = reading;
        if (readingsInARow < SustainedReports)
        {
            return Suggestion;
        }

        switch (reading)
        {
            // Congestion decides before the delays are looked at, so many refused sends read as
            // congested even with few frames sent.
            case Reading.Congested:
                // Once slower, it stays so until a sustained calm reading.
                IsSlower |= WatchesLevel;
                break;
            case Reading.Stalled:
                SeesStalls = true;
                break;
            default:
                // A sustained calm reading switches both back off.
                IsSlower = false;
                SeesStalls = false;
                break;
        }
        return Suggestion;
    }

    private enum Reading { Calm, Congested, Stalled }

    private Reading? ReadingOf(SlowdownSample sample)
    {
        if (!sample.CarriesEvidence)
        {
            return null;
        }
        if (sample.LinkBusyShare >= LinkBusyShareLimit)
        {
            return Reading.Congested;
        }

        // Without enough sent frames the delay figures say nothing.
        if (!sample.CarriesDelayEvidence)
        {
            return null;
        }

        // Without a calm baseline to compare with, the delays read as calm.
        if (sample.WireMedian is not { } median || calmMedian is not { } calmMed ||
            sample.WirePercentile95 is not { } percentile95 || calmPercentile95 is not { } calmP95)
        {
            // The first trusted delay samples therefore always read as calm and set the baseline.
            return Reading.Calm;
        }

        // Example: a calm median of 5 ms and 95th percentile of 12 ms against 16 ms and 33 ms rise
        // by 11 ms and 21 ms, both over the limits, so the sample reads as congested.
        var riseMedian = median - calmMed;
        var risePercentile95 = percentile95 - calmP95;

        // Congestion needs both the median and the 95th percentile to rise; a rise of the 95th
        // percentile alone reads as stalls.
        return riseMedian >= CongestionMedianRise && risePercentile95 >= CongestionPercentile95Rise
            ? Reading.Congested
            : risePercentile95 >= StallPercentile95Rise
                ? Reading.Stalled
                : Reading.Calm;
    }

    /// <summary>The lower of two values, or whichever is known when only one is.</summary>
    private static TimeSpan? Lower(TimeSpan? current, TimeSpan? next) =>
        next is { } value && (current is not { } best || value < best) ? value : current;
}
