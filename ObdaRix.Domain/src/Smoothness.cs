namespace ObdaRix.Domain;

/// <summary>
/// Accumulates the smoothness measurement for one settled stream.
/// </summary>
/// <remarks>
/// Every read of the clock is an argument (<see cref="DisplayReported" /> takes the arrival
/// instant rather than reading it), and the mutable tally is sealed in here rather than copied
/// back out after every frame.
/// </remarks>
public sealed class SmoothnessRecorder
{
    private readonly bool countsReplacedFrames;

    private readonly List<DisplayReportWindow> displayWindows = [];
    private long displayLost;
    private long framesReplaced;
    private long framesSent;

    private MonotonicInstant? lastReportAt;

    private MonotonicInstant motionStartedAt;
    private TimeSpan tallySpan;

    public SmoothnessRecorder(MonotonicInstant motionStartedAt, SmoothnessStream stream)
    {
        this.motionStartedAt = motionStartedAt;
        this.countsReplacedFrames = SmoothnessPolicy.CountsReplacedFrames(stream);
    }

    /// <summary>The instant the recorder measures from.</summary>
    public MonotonicInstant MotionStartedAt => this.motionStartedAt;

    /// <summary>The first instant a count counts from: the motion start plus the settle span.</summary>
    private MonotonicInstant CountsFrom => this.motionStartedAt + SmoothnessPolicy.SettleSpan;

    /// <summary>
    /// True once a report arrived at or after the instant the motion is taken to have settled.
    /// </summary>
    public bool ReportedMotionEnd =>
        this.lastReportAt is { } last && last >= this.motionStartedAt + SmoothnessPolicy.SettledMotion;

    /// <summary>
    /// Records a display report. <paramref name="arrival" /> is when the message reached the
    /// server, not when the display counted. An empty window, or one arriving at or before the
    /// motion start, is ignored. A window that began before the settle still adds its lost
    /// frames, but only one that began after it counts towards throughput and latency.
    /// </summary>
    public void DisplayReported(DisplayReportWindow window, MonotonicInstant arrival)
    {
        // A zero-length window would later divide shown frames by zero seconds; a report from
        // before the motion belongs to an earlier measurement.
        if (window.Length <= TimeSpan.Zero || arrival <= this.motionStartedAt)
        {
            return;
        }

        // Set only for windows that pass the guard above, so an ignored report never makes
        // ReportedMotionEnd true.
        this.lastReportAt = arrival;
        // Lost frames count even for a window that straddles the settle, so a stall during
        // settling still shows in the result.
        this.displayLost += window.FramesLost;
        // arrival minus the window length approximates when the display began counting; a 1 s
        // window arriving 0.5 s after the settle began before it, so it adds loss but not
        // throughput or latency.
        if (arrival - window.Length >= this.CountsFrom)
        {
            this.displayWindows.Add(window);
        }
    }

    /// <summary>
    /// Tallies a sender window that closed clean. Replaced frames count whenever the window closed
    /// after the motion start; the sent frames and the span count only for a window opened at or
    /// after the settle, so motion is not counted.
    /// </summary>
    public void TallyClosed(long sent, long replaced, MonotonicInstant openedAt, MonotonicInstant closedAt)
    {
        // A window with no positive span, or one that ended before the motion, adds nothing and
        // would only skew the sent rate.
        if (closedAt <= openedAt || closedAt <= this.motionStartedAt)
        {
            return;
        }

        if (this.countsReplacedFrames)
        {
            this.framesReplaced += replaced;
        }

        // Replaced frames were already added above, so a window opened during the settle still
        // contributes its replacements but not its sent frames or span.
        if (openedAt < this.CountsFrom)
        {
            return;
        }

        this.tallySpan += closedAt - openedAt;
        this.framesSent += sent;
    }

    /// <summary>
    /// The measurement, or null while the display has reported but not yet past the settled motion,
    /// or when nothing was measured. The display's throughput is preferred; the sender's tally is
    /// used when the display reported no counted window. Loss on the sending side is added to what
    /// the display reports.
    /// </summary>
    public SmoothnessMeasurement? Measurement() =>
        this.lastReportAt.HasValue && !this.ReportedMotionEnd
            ? null
            : this.TotalMeasurement();

    /// <summary>What the whole measurement adds up to - one total over every window, not an average.</summary>
    private SmoothnessMeasurement? TotalMeasurement()
    {
        var displayed = TimeSpan.Zero;
        long shown = 0;
        // The cap keeps the lost-frame total within int, so the cast below never wraps; a total of
        // 3,000,000,000 reports as 2,147,483,647.
        const long overflow = int.MaxValue;
        var lost = this.framesReplaced + this.displayLost;
        foreach (var window in this.displayWindows)
        {
            displayed += window.Length;
            shown += window.FramesShown;
        }

        if (displayed <= TimeSpan.Zero && this.tallySpan <= TimeSpan.Zero)
        {
            return null; //  nothing reported, and the sender closed no window
        }

        // The total frames over the total span, not an average of per-window rates: windows of 60
        // frames in 1 s and 30 in 0.5 s give 90 / 1.5 = 60 fps.
        var throughput = displayed > TimeSpan.Zero
            ? shown / displayed.TotalSeconds
            : this.framesSent / this.tallySpan.TotalSeconds;
        return new SmoothnessMeasurement(throughput, (int)Math.Min(lost, overflow), this.Latency(), this.displayWindows.Count);
    }

    /// <summary>The latency over the windows that measured it, null until one has.</summary>
    private LatencySummary? Latency()
    {
        // The latency median is the median of per-window medians; five windows give the entry at
        // Percentile.Index(0.5, 5).
        var medians = this.displayWindows.Where(static window => window.Latency is not null)
            .Select(static window => window.Latency!.Median).Order().ToList();
        if (medians.Count == 0)
        {
            return null;
        }

        // The worst 95th percentile of any window is kept rather than a median of them, so one bad
        // window is not averaged away.
        var worst = this.displayWindows.Where(static window => window.Latency is not null).Max(static window => window.Latency!.Percentile95);
        return new LatencySummary(medians[Percentile.Index(0.5, medians.Count)], worst);
    }
}

/// <summary>The parameters the estimate was made under, reported so two estimates can be compared.</summary>
/// <param name="Link">The link the stream ran over.</param>
/// <param name="Level">The quality level the client offered.</param>
/// <param name="Codec">The codec the client chose.</param>
/// <param name="PixelLayout">The pixel layout the client chose.</param>
/// <param name="Raster">The raster size the client is decoding at.</param>
/// <param name="FrameRateLimit">The stream's own frame rate cap, null when it has none.</param>
public sealed record SmoothnessStream(
    LinkKind Link,
    QualityLevel Level,
    CodecKind Codec,
    PixelLayout PixelLayout,
    PixelSize Raster,
    FrameRate? FrameRateLimit)
{
    /// <summary>True when the stream is rendered at full chroma.</summary>
    public bool IsFullColour => PixelLayouts.HasFullChroma(this.PixelLayout);
}

/// <summary>What one client could still have achieved, so a lower score is told apart from a slower client.</summary>
/// <param name="OffersHighest">True when the client offers the highest level.</param>
/// <param name="OffersLowerLevel">True when the client offers a level below it.</param>
/// <param name="Cable">Which physical link the client said it ran over.</param>
public sealed record SmoothnessOptions(bool OffersHighest, bool OffersLowerLevel, SmoothnessCable Cable)
{
    /// <summary>A client that offers nothing: no highest level, no choice below it, no known cable.</summary>
    public static readonly SmoothnessOptions NothingOnOffer = new(OffersHighest: false, OffersLowerLevel: false, SmoothnessCable.Unavailable);
}

/// <summary>The latency the display reported: how old a frame arriving now is.</summary>
public sealed record LatencySummary(TimeSpan Median, TimeSpan Percentile95);

/// <summary>Smoothness as the client measured it.</summary>
public sealed record SmoothnessMeasurement(double FramesPerSecond, int FramesDropped, LatencySummary? Latency, int DisplayWindows = 1)
{
    /// <summary>The throughput rounded to whole frames, zero when it is not a positive number.</summary>
    public int WholeFramesPerSecond
    {
        get
        {
            // Rounds half away from zero, so 59.5 shows as 60; NaN or infinity from a zero span
            // fall to zero below.
            var rounded = Math.Round(this.FramesPerSecond, MidpointRounding.AwayFromZero);
            if (!double.IsFinite(rounded) || rounded <= 0)
            {
                return 0;
            }

            // Clamps before the cast, since converting a double beyond the int range does not give
            // a meaningful value.
            return rounded < int.MaxValue ? (int)rounded : int.MaxValue;
        }
    }
}

/// <summary>
/// The outcome of a smoothness pass, and the thing the client's result screen is drawn from.
/// </summary>
/// <param name="Stream">The parameters the estimate was made under.</param>
/// <param name="TargetFrameRate">
/// The rate asked for - the stream's own cap, or the measurement cap when it has none.
/// </param>
/// <param name="CheckedAt">When the pass finished.</param>
public sealed record SmoothnessResult(
    SmoothnessStream Stream,
    FrameRate TargetFrameRate,
    SmoothnessMeasurement Measurement,
    SmoothnessVerdict Verdict,
    SmoothnessShortfall? Shortfall,
    SmoothnessAdvice? Advice,
    DateTimeOffset CheckedAt);
