namespace ObdaRix.Domain;

/// <summary>
/// Readings of <see cref="QualityLevel"/> (the enum declares its values only): the level's
/// step and cross-peer ordering, its lossless reading, and its ladder order.
/// </summary>
public static class QualityLevels
{
    /// <summary>True only for the top rung.</summary>
    public static bool IsLossless(this QualityLevel level) => level == QualityLevel.Highest;

    /// <summary>The next lower rung, or <c>null</c> at the floor.</summary>
    public static QualityLevel? Lower(this QualityLevel level) =>
        level == QualityLevel.Low ? null : level - 1;

    /// <summary>
    /// The lower of two rungs, in ladder order.
    /// </summary>
    public static QualityLevel Min(QualityLevel left, QualityLevel right) => left <= right ? left : right;

    /// <summary>All four rungs in ascending order — the ladder an offer presents.</summary>
    public static readonly System.Collections.Generic.IReadOnlyList<QualityLevel> All =
        [QualityLevel.Low, QualityLevel.Medium, QualityLevel.High, QualityLevel.Highest];
}
