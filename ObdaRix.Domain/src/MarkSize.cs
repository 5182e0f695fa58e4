namespace ObdaRix.Domain;

/// <summary>
/// One markup size, the single number-line for strokes, arrows, shape borders
/// and text outlines. A small set of named sizes felt wrong off-canvas; a
/// continuous range does not, and ranges are what the control is made of.
/// </summary>
public readonly record struct MarkSize
{
    public const double Min = 1;
    public const double Max = 10;

    // The three preset sizes, and Medium (4 pt) is the default every surface
    // starts from. The values sit on native's single scale, whose small,
    // medium and large rungs the keyboard's 1/2/3 shortcut still asks for.
    public static MarkSize Small => new(2);
    public static MarkSize Medium => new(4);
    public static MarkSize Large => new(7);

    /// <summary>
    /// Rounding comes before clamping, so 0.4 becomes 0, then 1, and 10.6 becomes 11, then 10;
    /// sizes are always whole numbers in 1 to 10.
    /// </summary>
    public MarkSize(double stroke) => Stroke = Math.Clamp(Math.Round(stroke), Min, Max);

    /// <summary>The stroke width, rounded and kept within the range.</summary>
    public double Stroke { get; }

    /// <summary>The round-trip string for settings and the wire.</summary>
    public string Stored => Stroke.ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Accepts a plain number (what fields send) and the old names (what
    /// settings files may hold), falling back to medium.
    /// </summary>
    public static MarkSize Parse(string? stored)
    {
        // Only "small" and "large" are mapped by name; "medium" fails the number parse and lands
        // on the Medium fallback anyway.
        if (stored == "small")
        {
            return Small;
        }

        if (stored == "large")
        {
            return Large;
        }

        // Culture-invariant parsing keeps "2.5" readable on comma-decimal systems; 2.5 then rounds
        // to 2.
        return double.TryParse(stored, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var value)
            ? new(value)
            : Medium;
    }
}
