using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A display's answer to "how do I draw you", moved between threads whole. Recomputing it per frame
/// would race a library toggle against a frame building its render list, so the frame keeps what it
/// was given for its whole life.
/// </summary>
internal sealed record DisplayFormat(
    CodecKind Codec,
    PixelLayout Layout,
    PixelSize Maximum,
    bool HardwareDecode = false,
    int? MaximumFrameRate = null)
{
    /// <summary>Whether a raster of this size can go to the hardware decoder, either way round.</summary>
    public bool DecodesInHardware(PixelSize raster) =>
        HardwareDecode && TileOffer.FitsEitherWay(raster, Maximum);
}
