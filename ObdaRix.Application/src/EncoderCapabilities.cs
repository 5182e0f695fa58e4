using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What the streamer's encoder sustains on its own hardware: the worst-case raster it holds real-time
/// with room to spare. Tiling does not raise this — it sums the same pixels across many encoders, so
/// the figure is a per-encoder limit, not a limit on what the display ultimately receives.
/// </summary>
public sealed record EncoderCapabilities(
    PixelSize? HevcMaximum,
    PixelSize? H264Maximum,
    GpuAdapter? Adapter = null)
{
    /// <summary>
    /// Shared value with neither codec limit and no adapter, for when no encoder figures exist;
    /// both maxima null means neither codec was measured.
    /// </summary>
    public static readonly EncoderCapabilities None = new(HevcMaximum: null, H264Maximum: null);
}
