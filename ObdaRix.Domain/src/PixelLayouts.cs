namespace ObdaRix.Domain;

/// <summary>
/// Readings of <see cref="PixelLayout"/>: an enumeration stays declaration-only,
/// behaviors live in one definition per reading.
/// </summary>
public static class PixelLayouts
{
    /// <summary>
    /// Whether a layout spends full color resolution, the one reading so both peers cannot drift.
    /// </summary>
    public static bool HasFullChroma(this PixelLayout layout) => layout == PixelLayout.Bgra;

    /// <summary>
    /// How many bytes a frame of these measures occupies in this layout.
    /// </summary>
    /// <remarks>
    /// Saturating: a wrapped negative size would be worse than an honest saturated one.
    /// </remarks>
    public static ByteCount RawFrameByteCount(this PixelLayout layout, PixelSize raster)
    {
        // An empty raster returns zero before the chroma ceilings, which would otherwise still
        // count a row or column.
        if (raster.IsEmpty)
        {
            return ByteCount.Zero;
        }

        // Widened BEFORE any arithmetic: `Width * Height` alone computes in thirty-two
        // bits and an oversized surface would wrap there before any saturation saw it.
        var width = (long)raster.Width;
        // Both sides are widened so the chroma arithmetic below also runs in 64 bits.
        var height = (long)raster.Height;
        var pictureArea = Saturation.Multiply(width, height);

        // Arithmetic SATURATES rather than wrapping.
        if (layout == PixelLayout.Bgra)
        {
            // Four bytes per pixel: 1920×1080 is 8294400 bytes.
            return new ByteCount(Saturation.Multiply(pictureArea, 4L));
        }

        // The luma plane plus the interleaved chroma plane: two bytes per ceilinged
        // chroma column, over the ceilinged chroma rows.
        var chromaWidth = width / 2 + width % 2;
        // Odd sides round up: a 3-row raster keeps 2 chroma rows.
        var chromaHeight = height / 2 + height % 2;
        // Each chroma sample holds two interleaved bytes.
        var chromaRowBytes = Saturation.Multiply(chromaWidth, 2L);
        // For 1920×1080, 2073600 luma bytes plus 960×2×540 = 1036800 chroma bytes totals 3110400.
        return new ByteCount(Saturation.Add(pictureArea, Saturation.Multiply(chromaRowBytes, chromaHeight)));
    }

    /// <summary>
    /// The uncompressed rate these measures produce on this layout at a cadence:
    /// <see cref="RawFrameByteCount"/> in bits, times the frames per second.
    /// </summary>
    /// <remarks>
    /// An invalid cadence reads zero.
    /// </remarks>
    public static BitRate RawBitRate(this PixelLayout layout, PixelSize raster, FrameRate frameRate)
    {
        // Zero or negative frames per second would give a meaningless or negative rate, so the
        // rate reads zero instead.
        if (!frameRate.IsValid)
        {
            return BitRate.Zero;
        }

        // Bytes to bits, then times the cadence, both saturating: 3110400 bytes at 60 fps is
        // 1492992000 bits per second.
        return new BitRate(Saturation.Multiply(Saturation.Multiply(layout.RawFrameByteCount(raster).Bytes, 8), frameRate.FramesPerSecond));
    }
}
