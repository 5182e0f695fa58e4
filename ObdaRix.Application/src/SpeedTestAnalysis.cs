using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Those samples as a <see cref="LinkMeasurement"/> - and nothing else,
/// because being a pure function apart is the whole reason this exists.
/// </summary>
internal static class SpeedTestAnalysis
{
    /// <summary>
    /// How much later than the typical answer one may come and still pass as
    /// part of the delivery - a fully sent, slightly late frame, and by far the
    /// commonest reason an answer is late at all.
    /// </summary>
    public static readonly TimeSpan StallExcess = TimeSpan.FromMilliseconds(30);

    /// <summary>How many stalls it takes to read them as a rate rather than as noise.</summary>
    private const int PeriodicStallMinimum = 3;

    /// <summary>How close to an even interval between stalls counts as one.</summary>
    private const double PeriodicTolerance = 0.25;

    /// <summary>The samples as one measurement, or <see langword="null"/> if either rate could not be taken.</summary>
    public static LinkMeasurement? Measurement(SpeedTestSamples samples)
    {
        // Both rates are required; without either one there is no measurement at all.
        if (ArrivalRate(samples.Sustained) is not { } sustained
            || TypicalBurstRate(samples.Paced) is not { } paced)
        {
            return null;
        }

        // Queueing makes it one-sided: a mouse's frames wait behind the bulk, never ahead.
        var paths = samples.Paced
            .Select(timing => TimeSpan.FromTicks(Math.Max(0,
                timing.LastArrivalNanoseconds + samples.ComputerMinusDisplay - timing.SendStarted.Nanoseconds) / 100))
            .Order()
            .ToList();

        // Stall start times are on the computer's clock, taken from each probe's Sent.
        var stalls = Stalls(samples.Probes);
        return new LinkMeasurement(
            samples.Link,
            sustained,
            paced,
            new DelaySummary(paths[Percentile.Index(0.5, paths.Count)], paths[Percentile.Index(0.95, paths.Count)], paths[^1]),
            stalls.Count,
            IsPeriodic(stalls),
            samples.Duration,
            samples.MeasuredAt);
    }

    /// <summary>
    /// The link's rate: a transfer's total bytes over its span.
    /// </summary>
    public static BitRate? ArrivalRate(IReadOnlyList<BurstTiming> bursts) =>
        bursts.Count == 0
            ? null
            : Rate(
                bursts.Sum(timing => (long)timing.Bytes),
                bursts.Max(timing => timing.LastArrivalNanoseconds)
                    - bursts.Min(timing => timing.FirstArrivalNanoseconds));

    /// <summary>
    /// What the wire demonstrably reached: the fastest single burst, or
    /// <see langword="null"/> if no burst gave a rate.
    /// </summary>
    public static BitRate? FastestBurstRate(IReadOnlyList<BurstTiming> bursts) =>
        BurstRates(bursts).Select(rate => (BitRate?)rate).LastOrDefault();

    /// <summary>
    /// Taken from the fastest round trip among them, because that one is the
    /// least likely to have sat anywhere but on the wire, and sitting anywhere
    /// else is what costs it its symmetry.
    /// </summary>
    public static long? ComputerMinusDisplay(IReadOnlyList<ProbeEcho> probes) => ComputerMinusDisplay(Answers(probes));

    /// <inheritdoc cref="ComputerMinusDisplay(IReadOnlyList{ProbeEcho})"/>
    public static long? ComputerMinusDisplay(IEnumerable<ClockEcho> echoes) =>
        echoes.OrderBy(echo => echo.RoundTrip).Select(echo => (long?)echo.ComputerMinusDisplay).FirstOrDefault();

    /// <summary>
    /// When the display could not read, keyed to the sender's clock: each
    /// answer is set against the typical answer rather than against the
    /// other clock, so the offset between them never matters.
    /// </summary>
    public static IReadOnlyList<long> Stalls(IReadOnlyList<ProbeEcho> probes)
    {
        var echoes = Answers(probes).ToList();
        if (echoes.Count == 0)
        {
            return [];
        }

        // Their own typical values, not clocks compared to clocks: a prompt
        // answer may spend as long again sitting in the display's queue as it
        // took to arrive, so neither gap is a travel time by itself.
        var typicalRoundTrip = Median(echoes.Select(echo => echo.RoundTrip));
        var typicalOutward = Median(echoes.Select(echo => echo.WayOut));
        // StallExcess in nanoseconds: one tick is 100 ns, so 30 ms is 300,000 ticks, or 30,000,000
        // ns.
        var excess = StallExcess.Ticks * 100;
        var stalls = new List<long>();
        bool wasStalled = false;

        // Runs are judged in sending order, whatever order the probes were stored in. A probe with
        // no answer always counts as stalled.
        foreach (var probe in probes.OrderBy(probe => probe.Sent))
        {
            var echo = probe.Answer;
            // A late outward trip alone is enough. Both sides are compared with their own medians,
            // so the clock offset inside WayOut cancels.
            bool stalled = echo is null
                || echo.Value.RoundTrip - typicalRoundTrip > excess
                || echo.Value.WayOut - typicalOutward > excess;
            // Only the first probe of a run of stalled probes is recorded, so one long stall
            // counts once, however many probes it swallows.
            if (stalled && !wasStalled)
            {
                stalls.Add(probe.Sent);
            }

            wasStalled = stalled;
        }

        return stalls;
    }

    /// <summary>
    /// Whether the stalls come at a steady interval - the signature of a
    /// repeating message rather than of the network, which is
    /// the whole reason <see cref="Stalls"/> is worth computing at all.
    /// </summary>
    public static bool IsPeriodic(IReadOnlyList<long> stalls)
    {
        if (stalls.Count < PeriodicStallMinimum)
        {
            return false;
        }

        // Gaps are taken between sorted times, so every gap is zero or positive.
        var ordered = stalls.Order().ToList();
        // Three stalls give two gaps, the fewest this check ever sees.
        var gaps = ordered.Zip(ordered.Skip(1), (earlier, later) => later - earlier).ToList();
        var typical = Median(gaps);
        // Guards against a zero median gap from duplicate stall times. Otherwise every gap must
        // lie within 25% of the median: with a median of 1,000, gaps of 750 to 1,250 pass.
        return typical > 0
            && gaps.All(gap => Math.Abs(gap - typical) <= typical * PeriodicTolerance);
    }

    /// <summary>Taken from the middle of the range - never the measured ceiling.</summary>
    private static BitRate? TypicalBurstRate(IReadOnlyList<BurstTiming> bursts)
    {
        var rates = BurstRates(bursts);
        return rates.Count == 0 ? null : rates[Percentile.Index(0.5, rates.Count)];
    }

    /// <summary>
    /// Sorted ascending, so the fastest rate is last and the median sits at the middle index.
    /// Bursts without a usable rate are dropped first.
    /// </summary>
    private static List<BitRate> BurstRates(IReadOnlyList<BurstTiming> bursts) => bursts
        .Select(timing => Rate(timing.Bytes, timing.LastArrivalNanoseconds - timing.FirstArrivalNanoseconds))
        .OfType<BitRate>()
        .Order()
        .ToList();

    /// <summary>
    /// Bytes to megabits per second: bytes * 8 bits, over nanoseconds, times 1,000. For example,
    /// 1,250,000 bytes over 10,000,000 ns gives 1,000 Mbit/s. An empty or zero-length span gives
    /// null rather than dividing by zero.
    /// </summary>
    private static BitRate? Rate(long bytes, long nanoseconds) =>
        bytes <= 0 || nanoseconds <= 0
            ? null
            : BitRate.MegabitsPerSecond(bytes * 8 * 1_000d / nanoseconds);

    /// <summary>
    /// Unanswered probes are left out here. Stalls still sees them through the full probe list.
    /// </summary>
    private static IEnumerable<ClockEcho> Answers(IEnumerable<ProbeEcho> probes) => probes
        .Where(probe => probe.Answer is not null)
        .Select(probe => probe.Answer!.Value);

    private static long Median(IEnumerable<long> values)
    {
        var ordered = values.Order().ToList();
        return ordered[Percentile.Index(0.5, ordered.Count)];
    }
}
