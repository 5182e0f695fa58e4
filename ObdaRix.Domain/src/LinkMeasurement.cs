namespace ObdaRix.Domain;

/// <summary>
/// The delay a display shows between what it sends back to the host and the moment the host receives it,
/// summarised over every sample a speed test gathered.
/// </summary>
public sealed record DelaySummary(TimeSpan Median, TimeSpan Percentile95, TimeSpan Worst);

/// <summary>
/// What a speed test measures on one link: the rates it sustained, how long the display took to show what it sent back, and
/// the negotiated speed it was measured at (the one a Thunderbolt reading is judged against). Valid exactly while
/// <see cref="IsReusable"/> holds.
/// </summary>
/// <param name="SustainedRate">
/// What the link carries on average over the run — the rate quality is judged against. Null where the test measured no
/// sustained rate.
/// </param>
/// <param name="BurstRate">
/// What the link carries at its fastest. Caps the sustained rate where both are known.
/// </param>
/// <param name="NegotiatedSpeed">The speed the link was running at when measured; only meaningful for Thunderbolt.</param>
public sealed record LinkMeasurement(LinkKind Link,
    BitRate? SustainedRate,
    BitRate BurstRate,
    DelaySummary Delay,
    int StallCount,
    bool HasPeriodicStalls,
    TimeSpan Duration,
    DateTimeOffset MeasuredAt,
    BitRate? NegotiatedSpeed = null)
{
    /// <summary>How long after the test a measurement still stands on its own, without another one.</summary>
    public static readonly TimeSpan ReuseWindow = TimeSpan.FromHours(24);

    /// <summary>
    /// True while this measurement still stands for <paramref name="now"/>: the window has not lapsed, and a Thunderbolt reading
    /// still names the speed the link is running at now (null where there is no speed to name, which satisfies it trivially).
    /// </summary>
    public bool IsReusable(DateTimeOffset now, BitRate? currentSpeed)
    {
        // A measurement stamped after now yields a negative age, which the next check rejects
        // rather than treating it as fresh.
        var age = now - MeasuredAt;

        // The window is half-open: at exactly 24 hours the measurement has lapsed, so a test taken
        // at 09:00 stands until 08:59:59 the next day.
        if (age < TimeSpan.Zero || age >= ReuseWindow)
        {
            return false;
        }

        // Only Thunderbolt is tied to its negotiated speed. A reading with no recorded speed
        // passes, and one with a speed must equal currentSpeed exactly, so a null currentSpeed
        // fails it.
        return Link != LinkKind.Thunderbolt || NegotiatedSpeed is not { } negotiatedSpeed || negotiatedSpeed == currentSpeed;
    }
}
