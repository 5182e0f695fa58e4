using System.Collections.Immutable;

namespace ObdaRix.Domain;

/// <summary>
/// The draw bar's tool vocabulary: which keys pick which tool, and the shape
/// tools the shape buttons cycle through — one table the card and the note
/// share, while each app keeps its own mechanics (the card's grab chord and
/// fillet, the note's per-kind glass). Select joins them: Esc and the bar's
/// button both hand the shortcut vocabulary's older word straight here.
/// </summary>
public static class MarkupTools
{
    /// <summary>
    /// The shape tools in their cycled order (the card's and the note's shared
    /// shortcuts hand each other shapes, so the order is app-independent).
    /// </summary>
    public static readonly IReadOnlyList<MarkupTool> Shapes =
        [MarkupTool.Rectangle, MarkupTool.Oval, MarkupTool.Line];

    // Each tool's key, the bar's buttons and both apps' tooltips read off this.
    private static readonly (MarkupTool Tool, char Letter)[] Letters =
    [
        (MarkupTool.Select, 'V'),
        (MarkupTool.Arrow, 'A'),
        (MarkupTool.Text, 'T'),
        (MarkupTool.Rectangle, 'R'),
        (MarkupTool.Oval, 'O'),
        (MarkupTool.Line, 'L'),
        (MarkupTool.Pencil, 'P'),
        (MarkupTool.Highlighter, 'H'),
        (MarkupTool.Pixelate, 'B'),
        (MarkupTool.Steps, 'N')
    ];

    /// <summary>The key that picks a tool.</summary>
    public static char Letter(MarkupTool tool) =>
        Letters.First(pair => pair.Tool == tool).Letter;

    /// <summary>The tool a typed key picks, or null for an unbound key.</summary>
    public static MarkupTool? ForLetter(char letter)
    {
        // The input is upper-cased before the comparison, so 'v' and 'V' both pick Select. The
        // table holds only upper-case letters.
        foreach (var (tool, bound) in Letters)
        {
            if (bound == char.ToUpperInvariant(letter))
            {
                return tool;
            }
        }

        // A key missing from Letters returns null so that the caller can ignore it. Letter, by
        // contrast, throws for a tool that has no entry.
        return null;
    }

    /// <summary>Whether a tool is one of the shape three.</summary>
    public static bool IsShape(MarkupTool tool) => Shapes.Contains(tool);

    /// <summary>
    /// The lower-cased name a tool uses on every shelf and wire, its enum name
    /// lower-cased to match.
    /// </summary>
    public static string Name(MarkupTool tool) => tool.ToString().ToLowerInvariant();

    /// <summary>A stored name back to a shape, the rectangle when none matches.</summary>
    public static MarkupTool ParseShape(string? stored) =>
        Shapes.FirstOrDefault(shape => Name(shape) == stored, MarkupTool.Rectangle);
}
