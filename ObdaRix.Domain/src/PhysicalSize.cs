namespace ObdaRix.Domain;

/// <summary>
/// How big a screen or window really is.
/// </summary>
/// <remarks>
/// <para>The unit is millimetres.</para>
/// <para>
/// Physical size is the only reliable basis for text size.
/// Backing factor says how many pixels a point is, but not how big a point ought to look: the same 2x figure can be
/// a 15" MacBook Pro, a 14" panel or a 31.5" monitor.
/// </para>
/// </remarks>
public readonly record struct PhysicalSize(double WidthInMillimetres, double HeightInMillimetres)
{
    /// <summary>
    /// Whether this is a figure text size can be sensibly derived from.
    /// </summary>
    /// <remarks>
    /// EDID can report a missing or nonsensical size, and a screen reached over a connection that restates it may
    /// report nothing at all.
    /// Anything that cannot serve as a denominator is treated as "not known", which it is.
    /// </remarks>
    public bool IsUsable =>
        double.IsFinite(WidthInMillimetres) && double.IsFinite(HeightInMillimetres) &&
        WidthInMillimetres > 0 && HeightInMillimetres > 0;
}
