using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The statistics window's context and the two statistics snapshots it spans, the only
/// input of the log line.</summary>
internal sealed record PictureStatisticsWindow(InstallationId Display, TimeSpan Period, LinkKind Link,
    QualityLevel Level, StreamProfile Profile, StreamStatistics Opened, StreamStatistics Closed,
    ProcessUsage UsageOpened, ProcessUsage UsageClosed);

/// <summary>One statistics log line for the passed window.</summary>
internal static class PictureStatisticsLine
{
    /// <summary>The fixed-vocabulary line: the link kind, the level policy, the profile and the
    /// observation window as context, the counters and spans of the two snapshots as the
    /// difference over the window, and the process CPU time and resident memory over the same
    /// window. Tile fields appear only under tile detection.</summary>
    public static string Of(PictureStatisticsWindow window)
    {
        StreamStatistics opened = window.Opened, closed = window.Closed;
        // Rates below divide by this; a zero period would give infinite or undefined rates.
        double seconds = window.Period.TotalSeconds;
        // Kept apart because both the frame rate and the idle flag rest on it; for example 300
        // frames over 10.0 s gives capture_fps=30.
        long captured = closed.FramesCaptured - opened.FramesCaptured;

        var fields = new List<(string Name, string Value)>
        {
            ("peer", window.Display.Value.ToString("D")),
            ("role", "computer"),
            ("period_s", StatisticsFormat.OneDecimal(seconds)),
            ("link", Handshake.LinkToken(window.Link)),
            ("level", Handshake.QualityToken(window.Level)),
            ("codec", window.Profile.Codec.ToString().ToLowerInvariant()),
            ("capture_fps", StatisticsFormat.Whole(captured / seconds)),
            ("sent", StatisticsFormat.Count(closed.FramesSent - opened.FramesSent)),
            ("replaced", StatisticsFormat.Count(closed.FramesReplaced - opened.FramesReplaced)),
            ("encoder_skipped", StatisticsFormat.Count(closed.FramesSkippedByEncoder - opened.FramesSkippedByEncoder)),
            ("encoder_busy", StatisticsFormat.Count(closed.EncoderBusy - opened.EncoderBusy)),
            ("link_busy", StatisticsFormat.Count(closed.WireBusy - opened.WireBusy)),
        };
        // Timing percentiles appear only when the closing snapshot has a measurement window;
        // without one the fields are left out rather than written as zero.
        if (closed.Window > TimeSpan.Zero)
            fields.AddRange(
            [
                ("convert_p50_ms", StatisticsFormat.Milliseconds(closed.ConvertMedian)),
                ("convert_p95_ms", StatisticsFormat.Milliseconds(closed.ConvertPercentile95)),
                ("encode_p50_ms", StatisticsFormat.Milliseconds(closed.EncodeMedian)),
                ("encode_p95_ms", StatisticsFormat.Milliseconds(closed.EncodePercentile95)),
                ("capture_to_send_p50_ms", StatisticsFormat.Milliseconds(closed.CaptureToSendMedian)),
                ("capture_to_send_p95_ms", StatisticsFormat.Milliseconds(closed.CaptureToSendPercentile95)),
            ]);
        // Bytes sent over the window as a rate; for example 25,000,000 bytes over 10 s is 20
        // megabits per second.
        fields.Add(("mbps", StatisticsFormat.Megabits(closed.BytesSent - opened.BytesSent, seconds)));
        if (window.Profile.Tiles != TileMode.None)
        {
            fields.Add(("tile_updates", StatisticsFormat.Count(closed.TileUpdates - opened.TileUpdates)));
            fields.Add(("tile_mbps", StatisticsFormat.Megabits(closed.TileBytes - opened.TileBytes, seconds)));
        }
        // Processor time is summed over all threads, so cpu_pct can exceed 100 on several cores;
        // 15 s over 10 s gives 150.0.
        TimeSpan cpu = window.UsageClosed.ProcessorTime - window.UsageOpened.ProcessorTime;
        fields.Add(("cpu_pct", StatisticsFormat.OneDecimal(cpu.TotalSeconds / seconds * 100)));
        // Memory is the closing value in decimal megabytes, not a difference: 512,000,000 bytes
        // gives 512.
        fields.Add(("mem_mb", StatisticsFormat.Count(window.UsageClosed.ResidentMemory.Bytes / 1_000_000)));
        // Idle means no frame was captured in the window, whatever was still sent.
        fields.Add(("idle", captured > 0 ? "no" : "yes"));

        return string.Join(' ', fields.Select(field => field.Name + "=" + field.Value));
    }
}
