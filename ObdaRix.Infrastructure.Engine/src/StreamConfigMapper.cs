/*
 * Converts stream settings into the native stream configuration and converts native stream
 * statistics back into managed values, with no state shared between the two directions. Native
 * fields are narrower than the managed values, so every rate or count is clamped to its target
 * range rather than left to wrap. Optional settings that are absent are sent as zero.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>Maps stream settings to the native configuration and native statistics back.</summary>
internal static class StreamConfigMapper
{
    /// <summary>No periodic keyframes.</summary>
    private const uint KeyFrameInterval = 0;

    /// <summary>One connection, one stripe.</summary>
    private const byte ConnectionCount = 1;
    private const byte StripeCount = 1;

    /// <summary>
    /// Example: a 5,000,000,000 bps bit rate becomes 4,294,967,295, and a refinement stillness of
    /// 300 ms becomes 255. Codecs other than Raw and Hevc fall back to H264, and unlisted tile
    /// modes fall back to None.
    /// </summary>
    public static SdStreamConfig ToNative(StreamConfig config)
    {
        // Computed once so that Layout, Matrix and ChromaLocation are always chosen from the same
        // flag.
        var fullChroma = PixelLayouts.HasFullChroma(config.Layout);
        // When refinement is null, all three refinement fields go out as zero.
        var refinement = config.Refinement;
        return new SdStreamConfig
        {
            StructSize = EngineNative.SizeOf<SdStreamConfig>(),
            Adapter = SdLuid.From(config.Output.Adapter),
            TargetId = config.Output.TargetId,
            Generation = config.Generation,
            Width = (uint)config.Size.Width,
            Height = (uint)config.Size.Height,
            FrameRateCap = (uint)(config.FrameRateCap?.FramesPerSecond ?? 0),
            BitRate = (uint)Math.Min(config.BitRate?.BitsPerSecond ?? 0, uint.MaxValue),
            KeyFrameInterval = KeyFrameInterval,
            Codec = config.Codec switch
            {
                CodecKind.Raw => EngineNative.Codec.Raw,
                CodecKind.Hevc => EngineNative.Codec.Hevc,
                _ => EngineNative.Codec.H264,
            },
            Layout = fullChroma ? (byte)2 : (byte)1,
            ConnectionCount = ConnectionCount,
            StripeCount = StripeCount,
            CaptureWidth = (uint)config.CaptureSize.Width,
            CaptureHeight = (uint)config.CaptureSize.Height,
            TileByteRate = (uint)Math.Min(config.TileByteRate, uint.MaxValue),
            FrameLimit = config.FrameLimit,
            LinkByteRate = (uint)Math.Min(config.LinkByteRate, uint.MaxValue),
            TileMode = config.Tiles switch
            {
                TileMode.Overlay => EngineNative.Tiles.Overlay,
                TileMode.OverlaySkip => EngineNative.Tiles.OverlaySkip,
                TileMode.Whole => EngineNative.Tiles.Whole,
                TileMode.OverlayYielding => EngineNative.Tiles.OverlayYielding,
                _ => EngineNative.Tiles.None,
            },
            LatencyMode = config.LowLatency ? (byte)0 : (byte)1,
            Primaries = 1, // BT.709
            Transfer = 2, // SDR
            Matrix = fullChroma ? (byte)0 : (byte)1, // RGB, BT.709
            ChromaLocation = fullChroma ? (byte)0 : (byte)1,
            RefinementFrames = (byte)Math.Clamp(refinement?.FrameCount ?? 0, 0, byte.MaxValue),
            RefinementStillnessMs = (byte)Math.Clamp(refinement?.Stillness.TotalMilliseconds ?? 0, 0, byte.MaxValue),
            RefinementBitRate = (uint)Math.Min(refinement?.BitRate.BitsPerSecond ?? 0, uint.MaxValue),
        };
    }

    /// <summary>
    /// The constructor takes its arguments by position, so this order must follow the
    /// StreamStatistics parameter order. TileLayerUs is 64-bit, so it goes through Count before
    /// becoming a TimeSpan.
    /// </summary>
    public static StreamStatistics ToStatistics(in SdStreamStats native) => new(
        Count(native.FramesCaptured),
        Count(native.FramesSent),
        Count(native.FramesReplaced),
        Count(native.WireBusy),
        Count(native.EncoderBusy),
        Count(native.BytesSent),
        Microseconds(native.WindowUs),
        Microseconds(native.CaptureToSendP50Us),
        Microseconds(native.CaptureToSendP95Us),
        Microseconds(native.ConvertP50Us),
        Microseconds(native.ConvertP95Us),
        Microseconds(native.EncodeP50Us),
        Microseconds(native.EncodeP95Us),
        Count(native.TileUpdates),
        Count(native.TileBytes),
        TimeSpan.FromMicroseconds(Count(native.TileLayerUs)),
        Count(native.TileSettles),
        Count(native.VideoSkipped),
        Count(native.FramesLostToLink),
        Count(native.FramesSkippedByEncoder));

    /// <summary>
    /// Saturates instead of wrapping negative: a counter of 2^63 becomes long.MaxValue.
    /// </summary>
    internal static long Count(ulong value) => (long)Math.Min(value, long.MaxValue);

    /// <summary>
    /// A 32-bit microsecond value spans at most about 71.6 minutes.
    /// </summary>
    internal static TimeSpan Microseconds(uint value) => TimeSpan.FromMicroseconds(value);
}
