using ObdaRix.Domain;
using Windows.UI.Core;

namespace ObdaRix.Presentation;

// What the pointer should look like while each tool is picked. The shapes have
// no cursor of their own, so each reads by a badge drawn beside the crosshair.
internal enum CursorKind
{
    Arrow,
    Crosshair,
    IBeam,

    // A look of its own rather than a crosshair with a badge: a pencil looks
    // the way it acts.
    Pencil,
}

internal enum CursorBadge
{
    None,
    Arrow,
    Square,
    Circle,
    Line,
    Checkerboard,
    Step,

    // A glyph drawn on the plate rather than a shape; the look carries the
    // glyph itself.
    Glyph,
}

internal readonly record struct ToolCursorLook(CursorKind Kind, CursorBadge Badge = CursorBadge.None, string Glyph = "")
{
    /// <summary>
    /// Any tool not listed throws, so a new MarkupTool needs a look here.
    /// </summary>
    public static ToolCursorLook For(MarkupTool tool) => tool switch
    {
        MarkupTool.Select => new(CursorKind.Arrow),
        MarkupTool.Text => new(CursorKind.IBeam),
        MarkupTool.Pencil => new(CursorKind.Pencil, Glyph: "\uE70F"),
        MarkupTool.Highlighter => new(CursorKind.Crosshair, CursorBadge.Glyph, "\uE7E6"),
        MarkupTool.Rectangle => new(CursorKind.Crosshair, CursorBadge.Square),
        MarkupTool.Oval => new(CursorKind.Crosshair, CursorBadge.Circle),
        MarkupTool.Line => new(CursorKind.Crosshair, CursorBadge.Line),
        MarkupTool.Pixelate => new(CursorKind.Crosshair, CursorBadge.Checkerboard),
        MarkupTool.Steps => new(CursorKind.Crosshair, CursorBadge.Step),
        MarkupTool.Arrow => new(CursorKind.Crosshair, CursorBadge.Arrow),
        _ => throw new ArgumentOutOfRangeException(nameof(tool)),
    };

    // A pencil is aimed at its tip, in the plate's lower-left corner, inset by
    // two logical points' worth of physical pixels; every other look is aimed
    // at the middle of the plate. `scale` is how many physical pixels a
    // logical point is.
    public static (int X, int Y) HotSpot(ToolCursorLook look, int side, double scale)
    {
        if (look.Kind != CursorKind.Pencil)
        {
            // Example: a 32-pixel plate is aimed at (16, 16).
            return (side / 2, side / 2);
        }

        // Example: side 32 at scale 1.5 gives an inset of 3 and a hot spot of (3, 28).
        var inset = (int)Math.Ceiling(2 * scale);
        return (inset, side - 1 - inset);
    }
}
