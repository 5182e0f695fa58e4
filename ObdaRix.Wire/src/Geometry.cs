namespace ObdaRix.Wire;

/// <summary>The panel's own measured facts, as the endpoint reports them.</summary>
/// <param name="PixelWidth">The width in pixels.</param>
/// <param name="PixelHeight">The height in pixels.</param>
/// <param name="PointWidth">The width in points.</param>
/// <param name="PointHeight">The height in points.</param>
/// <param name="ScaleThousandths">The panel's scale factor in thousandths, 1000 being 100%.</param>
/// <param name="NotchPixelHeight">The notch strip's height in pixels, or zero on a panel with none.</param>
/// <param name="RefreshRate">Hertz.</param>
/// <param name="NativeModeActive">Whether the panel is running its native mode.</param>
/// <param name="WidthMillimetres">The screen's width in millimetres, if known.</param>
/// <param name="HeightMillimetres">The screen's height in millimetres; present exactly when <paramref name="WidthMillimetres"/> is.</param>
public sealed record Panel(long PixelWidth, long PixelHeight, long PointWidth, long PointHeight,
    long ScaleThousandths, long RefreshRate, bool NativeModeActive, long NotchPixelHeight,
    long? WidthMillimetres = null, long? HeightMillimetres = null)
{
    /// <summary>The highest refresh rate accepted, in hertz.</summary>
    internal const long MostRefreshRate = 1000;

    /// <summary>
    /// The prefix is passed to every check so that a refusal names the field under the message's
    /// path.
    /// </summary>
    internal void Check(string prefix)
    {
        Surface.CheckRaster(PixelWidth, PixelHeight, PointWidth, PointHeight, prefix);
        // 250 to 8000 thousandths means a scale from 25% to 800%; 2000 is 200%.
        FieldCheck.Within(ScaleThousandths, 250, 8000, "scaleThousandths", prefix);
        FieldCheck.Within(RefreshRate, 1, MostRefreshRate, "refreshRate", prefix);
        // Zero is allowed here, unlike the sizes, because a panel with no notch reports a height
        // of zero.
        FieldCheck.Within(NotchPixelHeight, 0, 16_384, "notchPixelHeight", prefix);
        // Each millimetre size is range-checked alone, then the pairing check below rejects one
        // present without the other.
        FieldCheck.Within(WidthMillimetres, 1, 100_000, "widthMillimetres", prefix);
        FieldCheck.Within(HeightMillimetres, 1, 100_000, "heightMillimetres", prefix);
        FieldCheck.Paired(WidthMillimetres, HeightMillimetres, "widthMillimetres", "heightMillimetres", prefix);
    }
}

/// <summary>A surface the relay creates or fullscreens, as the endpoint reports it afterwards.</summary>
/// <remarks>The backing sizes are optional, and present together or not at all.</remarks>
public sealed record Surface(long PixelWidth, long PixelHeight, long PointWidth, long PointHeight,
    long? BackingPixelWidth = null, long? BackingPixelHeight = null)
{
    internal void Check(string prefix)
    {
        CheckRaster(PixelWidth, PixelHeight, PointWidth, PointHeight, prefix);
        // Backing sizes share the raster range of 2 to 16,384 but are checked only when present.
        FieldCheck.Within(BackingPixelWidth, 2, 16_384, "backingPixelWidth", prefix);
        FieldCheck.Within(BackingPixelHeight, 2, 16_384, "backingPixelHeight", prefix);
        FieldCheck.Paired(BackingPixelWidth, BackingPixelHeight, "backingPixelWidth", "backingPixelHeight", prefix);
    }

    /// <summary>Both size pairs together; a fact that appears on both sides uses this one range instead of restating it, and the range means one thing in either place.</summary>
    internal static void CheckRaster(long pixelWidth, long pixelHeight, long pointWidth, long pointHeight, string prefix)
    {
        // Pixel and point sizes share one range, so a 1-pixel or 16,385-point side is refused on
        // both a panel and a surface.
        FieldCheck.Within(pixelWidth, 2, 16_384, "pixelWidth", prefix);
        FieldCheck.Within(pixelHeight, 2, 16_384, "pixelHeight", prefix);
        FieldCheck.Within(pointWidth, 2, 16_384, "pointWidth", prefix);
        FieldCheck.Within(pointHeight, 2, 16_384, "pointHeight", prefix);
    }
}
