namespace ObdaRix.Domain;

// Every size-driven drawing measurement every surface needs, from the native
// stroke width: the text, the step badge, the highlighter's half-thickness and
// the pixelate block. Three sizes tune to three distinct readable results, so
// continuous stroke widths interpolate between those designed anchors instead
// of a second scale scattering the same stroke across unrelated sizes — the
// card caption pretext plotted three wires through but the note did not.
//
// Anchors (stroke -> text/badge/highlighter/block): small 2 -> 14/20/12/12 and
// large 7 -> 32/40/32/26 are the pretext wires; medium 4 -> 20/28/20/18 is the
// same type on native's single ladder (the private-Apple wires diverge — their
// shelf and their annotation card picked different drawing formulas — and the
// note plots nothing for their drawing option, so the two-scale ladder they sat
// on is retired here rather than carried over). The highlighter's classic band
// is twice the ink width, the badge's twice the text size, the block as close
// to the stock 18 as the large wire allows without washing out. Free hand
// drawing's width tracks the stroke itself, so it has no anchor here.
public readonly record struct MarkMetrics(
    double Stroke,
    double TextSize,
    double Badge,
    double Highlighter,
    int PixelBlock)
{
    /// <summary>
    /// Must stay sorted by stroke, with the medium anchor in the middle; Of picks the segment by
    /// comparing against Anchors[1] alone.
    /// </summary>
    private static readonly MarkMetrics[] Anchors =
    [
        new(2, 14, 20, 12, 12),
        new(4, 20, 28, 20, 18),
        new(7, 32, 40, 32, 26)
    ];

    public static MarkMetrics Of(MarkSize size)
    {
        // Clamping keeps t within 0 to 1, so no size extrapolates past the small or large anchor.
        var stroke = Math.Clamp(size.Stroke, MarkSize.Min, MarkSize.Max);
        // Stroke 4 itself falls in the lower segment with t = 1, landing exactly on the medium
        // anchor.
        var (lower, upper) = stroke <= Anchors[1].Stroke
            ? (Anchors[0], Anchors[1])
            : (Anchors[1], Anchors[2]);
        // For stroke 5: t = (5 - 4) / (7 - 4) = 1/3, so text = round(20 + 12/3) = 24 and block =
        // round(18 + 8/3) = 21.
        var t = Math.Clamp((stroke - lower.Stroke) / (upper.Stroke - lower.Stroke), 0.0, 1.0);

        // Rounding uses banker's rounding, so a midpoint such as 22.5 goes to 22.
        double Along(double from, double to) => Math.Round(from + (to - from) * t);

        return new(
            stroke,
            Along(lower.TextSize, upper.TextSize),
            Along(lower.Badge, upper.Badge),
            Along(lower.Highlighter, upper.Highlighter),
            (int)Along(lower.PixelBlock, upper.PixelBlock));
    }
}
