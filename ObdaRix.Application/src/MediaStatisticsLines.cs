/*
 * Writes one statistics log line per open display connection on one media channel, as the
 * difference between this reading and the one stored at that display's previous call. Write is
 * meant to be called repeatedly: the first sighting of a connection only stores a baseline, and
 * lines follow from the next call on while the same connection stays open.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The statistics log lines: one per open display connection on the chosen channel,
/// the figures accumulated over one display's connection since that display's previous line.</summary>
internal sealed class MediaStatisticsLines(ComputerPorts ports, IMediaChannels media, MediaChannel channel)
{
    private readonly Dictionary<InstallationId, (EngineMedia Connection, MediaStatistics Seen, MonotonicInstant TakenAt)> opened = new();

    public void Write(IEnumerable<(InstallationId Display, EngineMedia Connection)> connections)
    {
        MonotonicInstant now = ports.Clock.Now;
        List<(InstallationId, EngineMedia)> open = connections.ToList();
        // Forgets displays absent from this call, so a display that returns starts with a fresh
        // baseline; the ToList copy lets entries be removed while the keys are read.
        foreach (InstallationId display in opened.Keys.Where(display => open.All(connection => connection.Item1 != display)).ToList())
            opened.Remove(display);

        foreach ((InstallationId display, EngineMedia connection) in open)
        {
            MediaStatistics? seen = media.ReadStatistics(connection);
            if (seen == null) continue;   // this connection's count is gone
            // A different connection for the same display only replaces the baseline, so counters
            // from two connections are never subtracted.
            if (opened.TryGetValue(display, out var before) && before.Connection == connection)
                ports.Log.Write(LogLevel.Info, "statistics", Line(display, now - before.TakenAt, before.Seen, seen));
            opened[display] = (connection, seen, now);
        }
    }

    private string Line(InstallationId display, TimeSpan period, MediaStatistics start, MediaStatistics end)
    {
        List<(string Name, string Value)> fields =
        [
            ("peer", display.Value.ToString("D")),
            ("role", "computer"),
            ("stream", channel == MediaChannel.Sound ? "sound" : "camera"),
            ("period_s", StatisticsFormat.OneDecimal(period.TotalSeconds)),
        ];
        string latency = channel == MediaChannel.Sound ? "capture_to_send" : "arrival_to_sink";
        // Counts are differences, e.g. packets 100 then 160 give sent=60.
        fields.AddRange((IEnumerable<(string, string)>)(channel == MediaChannel.Sound
            ? [("sent", StatisticsFormat.Count(end.Packets - start.Packets)),
               ("dropped", StatisticsFormat.Count(end.Dropped - start.Dropped)),
               ("silence_s", StatisticsFormat.OneDecimal((end.Silence - start.Silence).TotalSeconds))]
            : [("received", StatisticsFormat.Count(end.Packets - start.Packets)),
               ("dropped", StatisticsFormat.Count(end.Dropped - start.Dropped))]));
        // Latency percentiles come from the end reading alone, not a difference.
        fields.Add((latency + "_p50_ms", StatisticsFormat.Milliseconds(end.LatencyMedian)));
        fields.Add((latency + "_p95_ms", StatisticsFormat.Milliseconds(end.LatencyPercentile95)));
        return string.Join(' ', fields.Select(field => field.Name + "=" + field.Value));
    }
}
