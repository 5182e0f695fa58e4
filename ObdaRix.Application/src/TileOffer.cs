using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Tiled-update capacity offered for a display: the largest raster, and whether layered or
/// full-frame updates are available. Pending while neither is.
/// </summary>
internal sealed record TileOffer(
    PixelSize Maximum, bool Layer, bool Full, long? ComposeRate)
{
    /// <summary>
    /// Pending when neither update kind is offered, whatever the maximum size.
    /// </summary>
    public bool IsPending => !Layer && !Full;

    /// <summary>Side of a square tile, in pixels.</summary>
    public const int Edge = 64;

    /// <summary>Columns and rows of tiles a raster covers, rounded up.</summary>
    public static (int Columns, int Rows) Grid(PixelSize raster) =>
        ((raster.Width + Edge - 1) / Edge, (raster.Height + Edge - 1) / Edge);

    /// <summary>Whether the raster fits the maximum, upright or turned sideways.</summary>
    public bool Admits(PixelSize raster) => FitsEitherWay(raster, Maximum);

    /// <summary>
    /// Tries the maximum upright and swapped: a 1080×1920 raster fits a 1920×1080 maximum by
    /// turning.
    /// </summary>
    public static bool FitsEitherWay(PixelSize raster, PixelSize maximum) =>
        raster.FitsIn(maximum) || raster.FitsIn(new PixelSize(maximum.Height, maximum.Width));
}
