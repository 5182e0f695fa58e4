using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial record TileEncoderFigures
{
    /// <summary>
    /// What the whole-grid encode costs at a raster: the figure measured at <see cref="ReferenceRaster"/>,
    /// scaled by the raster's pixels against the reference's.
    /// </summary>
    public TimeSpan FullBetter(PixelSize raster) =>
        FullBetterAtReference * ((double)raster.PixelCount / ReferenceRaster.PixelCount);
}
