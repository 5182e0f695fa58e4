namespace ObdaRix.Domain;

/// <summary>
/// What a check asks of a stream and what an answer is given, in one place:
/// the target speed and latency, the shortfall, the three-way verdict and the
/// advice that goes with it.
/// </summary>
public static class SmoothnessPolicy
{
    /// <summary>How many frames per second a measurement may fall short of its target by.</summary>
    public const int FrameRateCountingSlack = 1;

    /// <summary>How many dropped frames a measurement may have.</summary>
    public const int AllowedDrops = 0;

    /// <summary>The share of sixty, in frames per second, a measurement must reach to be mostly smooth.</summary>
    public const int GoodFrameRateOfSixty = 50;

    /// <summary>How long one observed stretch of real motion lasts.</summary>
    public static readonly TimeSpan MotionSpan = TimeSpan.FromSeconds(10);

    /// <summary>How often the receiver reports while a check runs.</summary>
    public static readonly TimeSpan DisplayReportInterval = TimeSpan.FromSeconds(5);

    /// <summary>How often a result produced elsewhere is looked for.</summary>
    public static readonly TimeSpan ReportPollInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>How long the tester waits either side of the motion span.</summary>
    public static readonly TimeSpan SettleSpan = TimeSpan.FromMilliseconds(500);

    /// <summary>How long a measurement takes once it has settled.</summary>
    public static readonly TimeSpan SettledMotion = MotionSpan + SettleSpan;

    /// <summary>
    /// How long the tester waits for a display's answer once motion has ended:
    /// the settle span, one report interval, and margin for it to be late.
    /// </summary>
    public static readonly TimeSpan ReportGrace = SettleSpan + DisplayReportInterval + TimeSpan.FromMilliseconds(500);

    /// <summary>The whole span on any one display, including the wait for its answer.</summary>
    public static readonly TimeSpan LongestMotion = MotionSpan + ReportGrace;

    /// <summary>How long the face may run brief motion-pattern turnovers between reports.</summary>
    public static readonly TimeSpan PatternDeadline = TimeSpan.FromSeconds(4);

    /// <summary>The largest median latency a raw stream can answer within.</summary>
    public static readonly TimeSpan RawLatencyBudget = TimeSpan.FromMilliseconds(15);

    /// <summary>
    /// The speed a stream already carrying full colour is measured against at
    /// <see cref="FullColourMeasuredRaster"/>.
    /// </summary>
    public static readonly FrameRate FullColourFrameRate = new(41);

    /// <summary>The pixel count the full-colour speed above was met at.</summary>
    public static readonly PixelSize FullColourMeasuredRaster = new(4480, 2520);

    /// <summary>
    /// The speed the bar sets on this stream: the cap it came with when it
    /// has one, else on a stream already carrying full colour the full-colour
    /// speed scaled by its pixel count and held between one and the raw speed,
    /// else what a raw stream is measured at.
    /// </summary>
    public static FrameRate TargetFrameRate(SmoothnessStream stream)
    {
        // A cap the stream came with always wins, even over the full-colour scaling below.
        if (stream.FrameRateLimit is { } limit)
        {
            return limit;
        }

        var raw = QualityPolicy.RawFrameRate;
        var pixels = stream.Raster.PixelCount;
        // A zero or negative pixel count would divide by zero or flip the sign, so it falls back
        // to the raw speed.
        if (!stream.IsFullColour || pixels <= 0)
        {
            return raw;
        }

        // For example, 41 fps at 4480×2520 gives 20 fps on an 8960×2520 raster: 41 × 11,289,600 /
        // 22,579,200 = 20.5, floored to 20.
        return new FrameRate((int)Math.Clamp(
            Math.Floor(
                (double)FullColourFrameRate.FramesPerSecond *
                FullColourMeasuredRaster.PixelCount / pixels),
            1, raw.FramesPerSecond));
    }

    /// <summary>
    /// The latency a stream is answered on: the raw budget on a raw stream
    /// only. A codec stream or a stream already carrying full colour answers
    /// on its speed alone.
    /// </summary>
    public static TimeSpan? LatencyBudget(SmoothnessStream stream) =>
        stream.Codec != CodecKind.Raw || stream.IsFullColour ? null : RawLatencyBudget;

    /// <summary>Whether a stream's replaced frames count against it: they do unless it already carries full colour.</summary>
    public static bool CountsReplacedFrames(SmoothnessStream stream) => !stream.IsFullColour;

    /// <summary>
    /// The first thing a measurement misses — speed, then drops, then
    /// latency — or <c>null</c> where it clears on all three.
    /// </summary>
    public static SmoothnessShortfall? Shortfall(SmoothnessMeasurement measurement, SmoothnessStream stream)
    {
        // The floor of one keeps a zero or negative cap from making every measurement pass.
        var target = Math.Max(TargetFrameRate(stream).FramesPerSecond, 1);
        // With a target of 60 and slack of 1, 59 whole frames passes and 58 falls short.
        if (measurement.WholeFramesPerSecond < target - FrameRateCountingSlack)
        {
            return SmoothnessShortfall.FrameRate;
        }

        if (measurement.FramesDropped > AllowedDrops)
        {
            return SmoothnessShortfall.Dropped;
        }

        // A missing latency summary never counts as a shortfall, even on a raw stream.
        if (LatencyBudget(stream) is { } budget && measurement.Latency is { } latency && latency.Median > budget)
        {
            return SmoothnessShortfall.Latency;
        }

        return null;
    }

    private static SmoothnessVerdict Verdict(
        SmoothnessMeasurement measurement, SmoothnessStream stream, SmoothnessShortfall? shortfall)
    {
        if (shortfall is null)
        {
            return SmoothnessVerdict.Smooth;
        }

        // This recomputes the same clamped target that the shortfall was judged against.
        var target = Math.Max(TargetFrameRate(stream).FramesPerSecond, 1);
        // The comparison is scaled to sixty: at a target of 60, 50 fps or more is mostly smooth;
        // at a target of 30, 25 or more.
        return measurement.WholeFramesPerSecond * 60d >= target * (double)GoodFrameRateOfSixty
            ? SmoothnessVerdict.MostlySmooth
            : SmoothnessVerdict.Choppy;
    }

    /// <summary>What to offer on <em>this</em> stream for its verdict, or <c>null</c> when it says nothing gets better.</summary>
    public static SmoothnessAdvice? Advice(
        SmoothnessVerdict verdict, SmoothnessStream stream, SmoothnessOptions options)
    {
        // The lower-quality offer is the same on every branch that makes one,
        // and absent when there is nothing below what this stream is showing.
        SmoothnessAdvice? lowerQuality = options.OffersLowerLevel
            ? SmoothnessAdvice.LowerQuality
            : null;

        // Smooth and mostly smooth both get no advice; only a choppy verdict offers anything.
        if (verdict != SmoothnessVerdict.Choppy)
        {
            return null;
        }

        if (stream.IsFullColour)
        {
            return SmoothnessAdvice.StandardColour;
        }

        // Highest quality is suggested only when a codec is in use and the options offer it;
        // otherwise the choice falls to the link.
        if (stream.Codec != CodecKind.Raw && options.OffersHighest)
        {
            return SmoothnessAdvice.HighestQuality;
        }

        // A device cable or Thunderbolt link has no better cable to suggest, so only lower quality
        // can be offered.
        return stream.Link is LinkKind.DeviceCable or LinkKind.Thunderbolt
            ? lowerQuality
            : options.Cable switch
            {
                SmoothnessCable.NotPreferred => SmoothnessAdvice.PreferThunderbolt,
                SmoothnessCable.OtherConnectionPreferred => SmoothnessAdvice.PreferredConnection,
                _ => lowerQuality,
            };
    }

    /// <summary>
    /// What the link can offer: unavailable unless the device is reachable
    /// over Thunderbolt and Thunderbolt is not already the foremost candidate;
    /// otherwise whether another connection class is preferred.
    /// </summary>
    public static SmoothnessCable Cable(bool reachesOverThunderbolt, LinkPreferences preferences) =>
        reachesOverThunderbolt && preferences.CandidateOrder.FirstOrDefault() != LinkKind.Thunderbolt
            ? preferences.PreferredClass switch
            {
                PreferredLinkClass.Ethernet or PreferredLinkClass.Wifi or PreferredLinkClass.Network => SmoothnessCable.OtherConnectionPreferred,
                _ => SmoothnessCable.NotPreferred,
            }
            : SmoothnessCable.Unavailable;

    /// <summary>
    /// Everything a finished measurement says: its target speed, shortfall,
    /// verdict and advice.
    /// </summary>
    public static SmoothnessResult Result(
        SmoothnessMeasurement measurement,
        SmoothnessStream stream,
        SmoothnessOptions options,
        DateTimeOffset checkedAt)
    {
        // The shortfall is worked out first because the verdict depends on it, and the advice
        // depends on the verdict.
        var shortfall = Shortfall(measurement, stream);
        var verdict = Verdict(measurement, stream, shortfall);
        return new SmoothnessResult(
            stream, TargetFrameRate(stream), measurement, verdict, shortfall,
            Advice(verdict, stream, options), checkedAt);
    }
}
