using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What the engine remembers between two readouts of one run's statistics, because a readout
/// is a reading of rates and a rate needs two readings.
/// </summary>
/// <remarks>
/// There is exactly one writer and one readout per stream: the engine that owns the
/// connection both serves the delivery loop that reads the statistics and consumes the
/// reports that come back. The link's loss therefore comes out of the same window whose
/// length turns a count into a rate.
/// </remarks>
internal sealed class StreamStatisticsMemory
{
    private readonly List<Mark> marks = [];
    private readonly FrameLossWatch lossWatch = new();

    private StreamRun run;
    private TimeSpan? latency;
    private MonotonicInstant? latencyMeasuredAt;
    private double? displayLost;
    private MonotonicInstant? displayReportedAt;

    public StreamStatisticsMemory(StreamRun run) => this.run = run;

    /// <summary>The run this memory belongs to.</summary>
    public StreamRun Run => this.run;

    /// <summary>
    /// The client's account of the stretch since its previous report -- its stream
    /// statistics and its latency summary, which it files together because they are one
    /// moment in its readout.
    /// </summary>
    public void DisplayReported(
        DisplayReportWindow? window,
        LatencySummary? latencies,
        MonotonicInstant arrival)
    {
        // Latency and loss are stored separately, so a report carrying only one of them leaves the
        // other's age untouched.
        if (latencies is { } summary)
        {
            this.latency = summary.Median;
            this.latencyMeasuredAt = arrival;
        }

        // A window that yields no rate measures nothing, and the previous report keeps
        // speaking until it ages out.
        if (window is { FramesLost: var lost, Length: var length }
            && FrameLossWatch.Rate(lost, length) is { } rate)
        {
            this.displayLost = rate;
            this.displayReportedAt = arrival;
        }
    }

    /// <summary>
    /// The readout of one stream.
    /// </summary>
    /// <param name="statistics">Counters read under the connection's lock.</param>
    /// <param name="profile">The negotiated profile the run ran at.</param>
    /// <param name="now">When the readout was taken.</param>
    public StreamReadout Read(StreamStatistics statistics, StreamProfile profile, MonotonicInstant now)
    {
        // The frame, loss and byte counters are cumulative, so each window is the difference
        // between this mark and an older one.
        var mark = new Mark(
            statistics.FramesCaptured, statistics.FramesLostToLink, statistics.BytesSent, now);

        // The mark the window measures from: the newest one old enough to span the window, and
        // none of them while one has never been seen, because a span without a reading behind
        // it is not a measurement.
        var since = this.marks.LastOrDefault(previous => now - previous.At > FrameLossWatch.CountedSpan);

        // Marks older than the window ended cannot open a later one, and the list would grow
        // for as long as the stream lives, so they are spilled once this reading no longer has
        // a use for them.
        this.marks.RemoveAll(previous => previous.At < since?.At);
        this.marks.Add(mark);

        // A zero length comes only with a null since, and every use below is guarded by since, so
        // the bitrate never divides by zero.
        var length = since is { } earlier ? now - earlier.At : TimeSpan.Zero;

        // Only a report that is current may speak for a window: a client that owes no reports
        // has nothing at all to say, and the delivery loop's count then answers on its own.
        var displayLoss = since is { } sinceMark ? FrameLossWatch.Rate(mark.Lost - sinceMark.Lost, length) : null;
        var reportAvailable = this.displayReportedAt is { } reportedAt
            && now - reportedAt <= FrameLossWatch.ReportLifetime;

        // For example, 900 captured now against 600 at a mark 5 s old gives 300 frames in 5 s.
        var captured = mark.Captured - (since?.Captured ?? 0);
        var movingNow = since is not null && StreamReadout.IsMoving(captured, length);

        // The client's answer and the server's count measure the same stretch from its two ends,
        // so they are combined rather than added, which would count one frame twice.
        var judgement = this.lossWatch.Judge(
            FrameLossWatch.Combined(displayLoss, reportAvailable ? this.displayLost : null), now);

        var readout = new StreamReadout(
            profile.Codec,
            HasTileLayer: profile.Tiles != TileMode.None,
            FrameRate: profile.FrameRateCap ?? QualityPolicy.RawFrameRate,
            judgement,

            // A latency is current for a lifetime of the readout only.
            Latency: this.latencyMeasuredAt is { } measuredAt && now - measuredAt <= StreamReadout.LatencyLifetime ? this.latency : null,
            BitRate: movingNow && profile.Codec != CodecKind.Raw && since is { } from
                ? new BitRate((long)((mark.Bytes - from.Bytes) * 8 / length.TotalSeconds))
                : null);

        return readout;
    }

    /// <summary>
    /// One reading of the counters. Two of them make one window.
    /// </summary>
    private sealed record Mark(long Captured, long Lost, long Bytes, MonotonicInstant At);
}
