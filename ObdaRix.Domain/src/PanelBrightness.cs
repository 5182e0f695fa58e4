namespace ObdaRix.Domain;

/// <summary>
/// A panel brightness in millionths, clamped to <c>0…</c><see cref="Whole"/>.
/// </summary>
public readonly record struct PanelBrightness
{
    /// <summary>
    /// One whole is a million millionths, so 0.25 brightness is 250000.
    /// </summary>
    public const long Whole = 1_000_000;

    /// <summary>
    /// Out-of-range input is clamped rather than rejected: −5 becomes 0 and 2000000 becomes Whole.
    /// </summary>
    public PanelBrightness(long millionths) => Millionths = Math.Clamp(millionths, 0, Whole);

    public long Millionths { get; }

    /// <summary>The same brightness as a 0…1 fraction.</summary>
    public double Fraction => Millionths / (double)Whole;

    /// <summary>
    /// A fraction converted to millionths.
    /// </summary>
    public static PanelBrightness FromFraction(double fraction) =>
        new(Saturation.ToInt64(fraction * Whole));
}
