using System;

namespace ObdaRix.Domain;

/// <summary>
/// How a compressed-quality session refines a still picture: the bit rate it may use, the pause
/// between refinements and how many frames it sends.
/// </summary>
public sealed record StillRefinement(BitRate BitRate, TimeSpan Stillness, int FrameCount)
{
    /// <summary>The refinement for a level and codec, or <c>null</c> where none is done: the
    /// compact level refines only a full raster; the higher compressed levels refine on Hevc,
    /// and on H.264 only a full raster.</summary>
    public static StillRefinement? Of(
        QualityLevel level, CodecKind codec, bool streamsFullRaster, BitRate streamRate, BitRate? limit)
    {
        (TimeSpan Interval, int FrameCount)? pacing = level switch
        {
            QualityLevel.Low when streamsFullRaster => FullRasterLowPacing,
            QualityLevel.High or QualityLevel.Medium
                when codec == CodecKind.Hevc || (codec == CodecKind.H264 && streamsFullRaster) => FullRatePacing,
            _ => null,
        };
        // Example: a 10 Mbit/s stream gives a still rate of 40 Mbit/s before the limit applies;
        // the rate is worked out even when no pacing is chosen.
        var bitRate = CompressedStreamLimits.Limiting(limit, Multiplied(streamRate));
        return pacing is { } chosen
            ? new StillRefinement(bitRate, chosen.Interval, chosen.FrameCount)
            : null;
    }

    /// <summary>The still loop's own bit rate: above the stream's rate, before the limit is
    /// applied.</summary>
    private static BitRate Multiplied(BitRate rate) => new(rate.BitsPerSecond * BitRateMultiplier);

    /// <summary>
    /// Has to stay above 1 so that stills refine above the stream's own rate.
    /// </summary>
    private const int BitRateMultiplier = 4;

    /// <summary>Pacing for the higher compressed levels.</summary>
    private static readonly (TimeSpan Interval, int FrameCount) FullRatePacing =
        (TimeSpan.FromMilliseconds(50), 10);

    /// <summary>Pacing for the compact level on a full raster.</summary>
    private static readonly (TimeSpan Interval, int FrameCount) FullRasterLowPacing =
        (TimeSpan.FromMilliseconds(150), 5);
}
