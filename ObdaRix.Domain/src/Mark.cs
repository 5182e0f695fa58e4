using System.Collections.Immutable;
using System.Drawing;
using System.Numerics;

namespace ObdaRix.Domain;

/// <summary>The markup tool that produced a mark.</summary>
#if false // declared in Markup.cs
public enum MarkupTool { None, Arrow, Line, Rectangle, Oval, Text, Steps, Pencil, Highlighter, Pixelate }
#endif

/// <summary>One annotation in an image's vector layer.</summary>
/// <remarks>
/// Points are in image pixels, so a mark keeps its position, size and weight
/// whatever the window or the crop do; the canvas only maps pixels to screen
/// space. A two-point mark is drawn from Points[0] to Points[1].
/// </remarks>
public sealed record Mark(
    int Id,
    MarkupTool Kind,
    ImmutableArray<Vector2> Points,
    MarkupStyle Style,
    string Text = "")
{
    /// <summary>The first point the pointer went down at.</summary>
    public Vector2 First => Points[0];

    /// <summary>The point the pointer currently reaches.</summary>
    public Vector2 Last => Points[^1];

    /// <summary>The rectangle these two points span, corners in order.</summary>
    public RectangleF Box => RectangleF.FromLTRB(
        MathF.Min(First.X, Last.X), MathF.Min(First.Y, Last.Y),
        MathF.Max(First.X, Last.X), MathF.Max(First.Y, Last.Y));

    /// <summary>The mark shifted by <paramref name="delta"/>, every point and all.</summary>
    public Mark Moved(Vector2 delta) => this with { Points = Points.Select(point => point + delta).ToImmutableArray() };
}
