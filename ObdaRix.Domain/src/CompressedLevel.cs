namespace ObdaRix.Domain;

/// <summary>
/// How one compressed <see cref="QualityLevel"/> renders, and the raster it renders it at. The average bit rate is
/// what the encoder holds its stream at; the minimum link rate is what that stream needs on the wire.
/// </summary>
public sealed record CompressedLevel(
    QualityLevel Level,
    CompressedRasterRule Raster,
    FrameRate FrameRateLimit,
    BitRate AverageBitRate,
    BitRate MinimumLinkRate,
    int? FullRasterPixelLimit = null);

/// <summary>
/// The compressed path's levels in one place, ordered from cheapest to richest the same way
/// <see cref="QualityLevel"/> is, so a settings screen can iterate them. <see cref="Entry"/> looks up
/// the entry for a specific level.
/// </summary>
public static class CompressedLevelTable
{
    /// <summary>Low: one pixel per point, 30 Hz, at 5 Mbps, with a full-raster pixel limit.</summary>
    public static readonly CompressedLevel Low = new(
        QualityLevel.Low,
        CompressedRasterRule.OnePixelPerPoint,
        new FrameRate(30),
        BitRate.MegabitsPerSecond(5),
        BitRate.Zero,
        FullRasterPixelLimit: 4_100_000);

    /// <summary>Medium: desktop pixels, 60 Hz at 30 Mbps.</summary>
    public static readonly CompressedLevel Medium = new(
        QualityLevel.Medium,
        CompressedRasterRule.DesktopPixels,
        new FrameRate(60),
        BitRate.MegabitsPerSecond(30),
        BitRate.MegabitsPerSecond(100));

    /// <summary>
    /// High: desktop pixels, 60 Hz at 40 Mbps, needing a 300 Mbps link where Medium needs 100 Mbps.
    /// </summary>
    public static readonly CompressedLevel High = new(
        QualityLevel.High,
        CompressedRasterRule.DesktopPixels,
        new FrameRate(60),
        BitRate.MegabitsPerSecond(40),
        BitRate.MegabitsPerSecond(300));

    /// <summary>
    /// Kept in the same order as QualityLevel, cheapest first, so a settings screen listing this
    /// table shows the levels in rank order.
    /// </summary>
    public static readonly IReadOnlyList<CompressedLevel> All = [Low, Medium, High];

    /// <summary>
    /// Null when the level has no compressed entry, which leaves the ladder's budget rule null for
    /// that level.
    /// </summary>
    public static CompressedLevel? Entry(QualityLevel level) => All.FirstOrDefault(entry => entry.Level == level);
}
