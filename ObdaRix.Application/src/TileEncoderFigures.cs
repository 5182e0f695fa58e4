using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A live tiled encoder's own cost, measured at its own raster and fed back across the engine command
/// port: two encoders built from different hardware have different costs, so the cost is reported
/// rather than assumed from a per-GPU matrix.
/// </summary>
public sealed partial record TileEncoderFigures(
    TimeSpan TypedMedian,
    TimeSpan TypedPercentile95,
    TimeSpan FullBetterAtReference)
{
    /// <summary>
    /// The raster those figures were measured at — a production raster, not a probe, so the viability
    /// arithmetic in the domain reads the measurement rather than a stand-in for it.
    /// </summary>
    public static readonly PixelSize ReferenceRaster = new(5120, 2880);
}
