namespace ObdaRix.Domain;

/// <summary>
/// What an MP4 recording is encoded as: the video's size, rate and bit budget,
/// and spacing between its keyframes.
///
/// The output is coded at most 3840 px wide, with both sides even.
/// </summary>
public sealed record RecordingPlan(
    PixelSize Output, FrameRate Rate, BitRate BitRate, TimeSpan KeyFrameInterval)
{
    /// <summary>The recorded frame rate.</summary>
    public static readonly FrameRate MaxRate = new(60);

    /// <summary>The highest bit rate a recording is coded at.</summary>
    public static readonly BitRate MaxBitRate = BitRate.MegabitsPerSecond(40);


    /// <summary>At most this many pixels across: enough for 4K.</summary>
    public const int MaxWidth = 3840;

    /// <summary>
    /// Bits per pixel per frame for a screen recording, before the cap of
    /// <see cref="MaxBitRate"/>.
    /// </summary>
    private const double BitsPerPixel = 0.12;

    /// <summary>The plan for an area of backing-store pixels, at most <see cref="MaxWidth"/> wide.</summary>
    public static RecordingPlan For(PixelSize area)
    {
        PixelSize fitted = Fit(area, MaxWidth);

        // The codec wants an even size, so an odd side loses its last row or column.
        PixelSize output = new(Math.Max(2, fitted.Width & ~1), Math.Max(2, fitted.Height & ~1));

        // At 1920×1080 this asks 1920*1080*0.12*60 ≈ 14.9 Mbit/s, under the 40 Mbit/s cap; a 4K
        // area reaches about 59.7 Mbit/s and is capped.
        BitRate wanted = new(Saturation.ToInt64(output.PixelCount * BitsPerPixel * MaxRate.FramesPerSecond));
        return new RecordingPlan(output, MaxRate, BitRate.Min(wanted, MaxBitRate), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// <paramref name="size"/> scaled down to <paramref name="maxWidth"/> wide,
    /// keeping its aspect ratio; unchanged when it already fits.
    /// </summary>
    internal static PixelSize Fit(PixelSize size, int maxWidth)
        => size.Width <= maxWidth
            ? size
            : new(maxWidth, Math.Max(1, (int)Math.Round((double)size.Height * maxWidth / size.Width)));
}
