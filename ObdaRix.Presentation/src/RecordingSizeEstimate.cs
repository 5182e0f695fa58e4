using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// How large a trimmed MP4 will be, from the take's sample tables: the samples the trim keeps
/// (video from the sync sample at or before the start, since the cut begins there), plus the
/// file's own overhead in proportion to the length kept.
/// </summary>
public sealed class RecordingSizeEstimate(Mp4SampleTable table, TimeSpan duration)
{
    private readonly long overhead = Math.Max(0, table.FileSize
        - table.Tracks.Sum(track => track.Samples.Sum(sample => sample.Size)));

    public ByteCount Of(ClipRange range)
    {
        if (range.Covers(duration))
            return new ByteCount(table.FileSize);

        long kept = 0;
        foreach (var track in table.Tracks)
        {
            var from = range.Start;
            if (track.IsVideo)
            {
                var sync = track.Samples.LastOrDefault(sample => sample.IsSync && sample.Time <= range.Start);
                if (sync.IsSync) from = sync.Time;
            }
            kept += track.Samples.Where(sample => sample.Time >= from && sample.Time < range.End).Sum(sample => sample.Size);
        }
        var share = duration > TimeSpan.Zero ? range.Length / duration : 1;
        return new ByteCount(kept + (long)(overhead * share));
    }
}
