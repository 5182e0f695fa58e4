namespace ObdaRix.Domain;

/// <summary>
/// Percentile-by-index over an ascending sample set: the sample count times a fraction,
/// truncated and clamped to the last index. One home for the law so its users cannot drift.
/// </summary>
public static class Percentile
{
    /// <summary>
    /// Percentile.Index(Median, 10) is 5; Percentile.Index(NinetyFifth, 10) is (int)9.5, which is
    /// 9.
    /// </summary>
    public const double Median = 0.5;
    /// <summary>
    /// With 20 samples, 20 × 0.95 = 19, the last index; the clamp only matters when the fraction
    /// reaches 1.0. A zero count yields −1, so callers must check for an empty set.
    /// </summary>
    public const double NinetyFifth = 0.95;

    /// <summary>The sample index whose value owns <paramref name="fraction"/> of the set.</summary>
    public static int Index(double fraction, int count) => Math.Min(count - 1, (int)(count * fraction));
}
