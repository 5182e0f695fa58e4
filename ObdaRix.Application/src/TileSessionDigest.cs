using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A measured session's BC7 measurement: the difference between two successive engine
/// statistics, summed. Consecutive readings of one stream diff; a change of stream starts a
/// new series without subtracting the previous reading, and a frame count below its last
/// reading is taken as a reset.
/// </summary>
internal sealed class TileSessionDigest
{
    private (EngineStream Stream, StreamStatistics Statistics)? last;
    private TimeSpan layerTime;
    private long settles;
    private long tileUpdates;
    private long tileBytes;
    private long videoFrames;
    private long skippedVideo;
    private long failures;

    public void Include(EngineStream stream, StreamStatistics statistics)
    {
        // Diffing is used only for the same stream with a frame count that has not dropped;
        // otherwise the reading is summed whole as a new series.
        StreamStatistics? previous = last is { } pair && pair.Stream == stream
            && statistics.FramesSent >= pair.Statistics.FramesSent ? pair.Statistics : null;
        last = (stream, statistics);
        layerTime += statistics.TileLayerTime - (previous?.TileLayerTime ?? TimeSpan.Zero);
        settles += statistics.TileSettles - (previous?.TileSettles ?? 0);
        tileUpdates += statistics.TileUpdates - (previous?.TileUpdates ?? 0);
        tileBytes += statistics.TileBytes - (previous?.TileBytes ?? 0);
        // Video frames are the frames sent that were not tile updates, diffed the same way.
        videoFrames += statistics.FramesSent - statistics.TileUpdates
            - (previous is null ? 0 : previous.FramesSent - previous.TileUpdates);
        skippedVideo += statistics.VideoSkipped - (previous?.VideoSkipped ?? 0);
    }

    public void Failed() => failures++;

    /// <summary>Null where the session carried no BC7 work and failed none.</summary>
    public AnalyticsEvent.Bc7SessionSummary? Summary(TimeSpan sessionLength)
    {
        if (layerTime <= TimeSpan.Zero && tileUpdates == 0 && failures == 0)
        {
            return null;
        }

        // A floor of one second keeps the byte rate finite for an empty or very short session.
        double seconds = Math.Max(sessionLength.TotalSeconds, 1);
        return new AnalyticsEvent.Bc7SessionSummary(
            AnalyticsBuckets.Share(layerTime.TotalSeconds, sessionLength.TotalSeconds),
            AnalyticsBuckets.Frames(settles),
            AnalyticsBuckets.Speed(new BitRate((long)(tileBytes * 8 / seconds))),
            AnalyticsBuckets.Share(skippedVideo, videoFrames + skippedVideo),
            AnalyticsBuckets.Frames(failures));
    }
}
