using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Decides and runs the measurement of the machine's tile encoders, and remembers its answer.
/// </summary>
/// <remarks>
/// When a measurement was in flight while the machine pushed a raw stream, the two overlapped
/// on the GPU and encoder. Its answer is discarded and the measurement starts again at the
/// next moment none of the raw feeds is live.
/// </remarks>
internal sealed class TileEncoderProbeRunner
{
    private IEncoderCapabilities encoders;
    private IClock clock;
    private ILog log;

    private readonly object gate = new();
    private readonly HashSet<InstallationId> rawStreams = new();

    private TileEncoderProbeAnswer? answer;
    private bool isDue;
    private bool isRunning;
    private bool overlappedRaw;

    public TileEncoderProbeRunner(IEncoderCapabilities encoders, IClock clock, ILog log)
    {
        this.encoders = encoders;
        this.clock = clock;
        this.log = log;
    }

    /// <summary>
    /// The machine's answer, the same one for every display. Null while the measurement has
    /// not yet spoken.
    /// </summary>
    public TileEncoderProbeAnswer? Answer
    {
        get
        {
            lock (this.gate)
            {
                return this.answer;
            }
        }
    }

    /// <summary>
    /// Files the measurement as due and starts it if its moment is already there.
    /// </summary>
    public void Start()
    {
        lock (this.gate)
        {
            this.isDue = true;
        }

        this.RunIfDue();
    }

    /// <summary>
    /// Follows one display's stream: whether it is a raw feed, and - while no lasting answer
    /// is in hand - files the measurement as due when a compressed stream runs.
    /// </summary>
    /// <param name="streaming">The running stream's codec; `null` while none is running.</param>
    public void Follow(InstallationId display, CodecKind? streaming)
    {
        lock (this.gate)
        {
            if (streaming == CodecKind.Raw)
            {
                this.rawStreams.Add(display);
                // A raw feed that begins mid-measurement marks the run as overlapped, so its
                // answer is thrown away when it finishes.
                this.overlappedRaw |= this.isRunning;
            }
            else
            {
                this.rawStreams.Remove(display);
            }

            // A lasting answer, Measured or Unsupported, is never asked for again; only a missing
            // or transient one is.
            if (streaming is { } kind and not CodecKind.Raw && this.answer is null or TileEncoderProbeAnswer.Transient)
            {
                this.isDue = true;
            }
        }

        this.RunIfDue();
    }

    /// <summary>
    /// Starts the measurement if it is due, none is running and none of the raw feeds is live.
    /// </summary>
    private void RunIfDue()
    {
        lock (this.gate)
        {
            // Any live raw feed holds the measurement back; it is retried from Follow or Measure
            // once the last feed leaves.
            if (!this.isDue || this.isRunning || this.rawStreams.Count > 0)
            {
                return;
            }

            // The flags are set under the lock before scheduling, so concurrent callers cannot
            // start a second measurement.
            this.isDue = false;
            this.isRunning = true;
        }

        // The probe runs on the clock's schedule, off the caller's thread and outside the lock.
        _ = this.clock.Schedule(TimeSpan.Zero, this.Measure);
    }

    private void Measure()
    {
        // The probe runs without the lock, so Follow can still record raw feeds while it is in
        // flight.
        var measured = this.encoders.ProbeTiles();

        lock (this.gate)
        {
            this.isRunning = false;

            // Only a Measured answer is discarded after an overlap; an Unsupported answer does not
            // depend on load and is kept.
            if (this.overlappedRaw && measured is TileEncoderProbeAnswer.Measured)
            {
                measured = new TileEncoderProbeAnswer.Transient();
                this.isDue = true;
            }

            this.overlappedRaw = false;

            // A transient answer never overwrites a lasting one, so a later retry cannot erase an
            // earlier measurement.
            if (measured is not TileEncoderProbeAnswer.Transient or null || this.answer is null or TileEncoderProbeAnswer.Transient)
            {
                this.answer = measured;
            }
        }

        this.log.Write(LogLevel.Info, "tiles", $"BC7 tile encoder probe: {Describe(measured)}");
        // A retry filed as due after an overlap starts here if no raw feed is live any longer.
        this.RunIfDue();
    }

    private static string Describe(TileEncoderProbeAnswer answer) => answer switch
    {
        TileEncoderProbeAnswer.Measured { Figures: var figures } =>
            $"64 typed tiles {Milliseconds(figures.TypedMedian)} p50, {Milliseconds(figures.TypedPercentile95)} p95; " +
            $"better at 5120x2880 {Milliseconds(figures.FullBetterAtReference)}",
        TileEncoderProbeAnswer.Unsupported => "the render adapter cannot run it, no tile layer",
        _ => "transient, asked again at the next compressed stream",
    };

    private static string Milliseconds(TimeSpan span) =>
        $"{span.TotalMilliseconds.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)} ms";
}
