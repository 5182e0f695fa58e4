using System.Numerics;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;
using Windows.UI;
using Windows.UI.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// Draws the painted tool cursor, in the cursor's own resolution.
/// </summary>
internal static class CursorArt
{
    // Device-independent units unless the name says otherwise.
    private const float Arm = 12, Gap = 1.5f, Stroke = 1;
    private const float Halo = 1;
    private const float BadgeOffset = 5, BadgeSide = 9;

    /// <summary>
    /// <paramref name="side"/> is the backing size in pixels; <paramref name="scale"/> its
    /// density relative to the monitor, so the drawing covers the same display area at a
    /// higher resolution rather than more of it.
    /// </summary>
    public static byte[] Draw(ToolCursorLook look, int side, double scale)
    {
        var device = CanvasDevice.GetSharedDevice();
        // Fixed at 96 DPI so one drawing unit is one backing pixel; the scale is applied by hand
        // through s instead.
        using var target = new CanvasRenderTarget(device, side, side, 96);
        using (var session = target.CreateDrawingSession())
        {
            session.Clear(MarkRenderer.Transparent);

            var (hotX, hotY) = ToolCursorLook.HotSpot(look, side, scale);
            // Half a pixel in lands the cross on the hot pixel's centre, so a one-pixel black line
            // covers that column exactly rather than straddling two.
            var pixel = new Vector2(hotX + 0.5f, hotY + 0.5f);
            var s = (float)scale;

            if (look.Kind == CursorKind.Pencil)
            {
                DrawPencil(session, look.Glyph, pixel, s);
            }
            else
            {
                DrawCrosshair(session, pixel, s);
                // The badge sits below and right of the centre, offset and sized in
                // device-independent units times the density, so it keeps its place at any scale.
                DrawBadge(session, look, pixel + new Vector2(BadgeOffset * s), BadgeSide * s, s);
            }
        }

        // Win2D reads back premultiplied BGRA; the cursor bytes are handed on as straight colour.
        return Straight(target.GetPixelBytes());
    }

    private static readonly Color Black = new() { A = 255 };
    private static readonly FontWeight Bold = new() { Weight = 700 };

    // Side of the drawn pencil, and the gap between its tip and the cursor centre.
    private const float PencilSide = 22;
    internal const float PencilInset = 2;

    /// <summary>
    /// The pencil's tip is drawn at the drawn centre, so it is where the stroke will fall
    /// — the hot point in <see cref="ToolCursorLook.HotSpot"/>. Everything else is white on
    /// black so it reads over both paper and ink.
    /// </summary>
    private static void DrawPencil(CanvasDrawingSession session, string glyph, Vector2 tip, float s)
    {
        var (shape, bounds) = GlyphShape(session, glyph);
        using var outline = shape;
        // The ink's bottom-left corner goes on the tip, its longer side scaled to the pencil's size.
        var side = PencilSide * s / (float)Math.Max(bounds.Width, bounds.Height);
        var foot = new Vector2((float)bounds.X, (float)(bounds.Y + bounds.Height));
        using var sized = shape.Transform(
            Matrix3x2.CreateTranslation(-foot) * Matrix3x2.CreateScale(side) * Matrix3x2.CreateTranslation(tip));
        // The outline is drawn 2s wide before the fill, so the fill hides its inner half and
        // leaves a white rim of about s outside the black.
        session.DrawGeometry(sized, MarkRenderer.White, 2 * s);
        session.FillGeometry(sized, Black);
    }

    private static void DrawCrosshair(CanvasDrawingSession session, Vector2 centre, float s)
    {
        // White under black, as on a real cursor theme. The arms stop short of the centre
        // so it stays clear, and black never touches where the tool draws.
        foreach (var axis in Arms)
        {
            // Each white line starts and ends one halo earlier and later and is two halos wider
            // than the black one, so it frames the black on every side.
            session.DrawLine(
                centre + (axis * Gap * s) - (axis * Halo * s),
                centre + (axis * Arm * s) + (axis * Halo * s),
                MarkRenderer.White,
                (Stroke + (2 * Halo)) * s);
        }

        // Black goes in a second pass so no white line from another arm paints over it.
        foreach (var axis in Arms)
        {
            session.DrawLine(centre + (axis * Gap * s), centre + (axis * Arm * s), Black, Stroke * s);
        }
    }

    private static readonly Vector2[] Arms = [Vector2.UnitX, -Vector2.UnitX, Vector2.UnitY, -Vector2.UnitY];

    private static void DrawBadge(CanvasDrawingSession session, ToolCursorLook look, Vector2 origin, float size, float s)
    {
        // Inset by one stroke on each side so the outline's width stays inside the badge square.
        var box = new Rect(origin.X + Stroke * s, origin.Y + Stroke * s, size - (Stroke * 2 * s), size - (Stroke * 2 * s));
        using var shape = look.Badge switch
        {
            CursorBadge.Arrow => Path(session, path =>
            {
                var left = (float)box.Left;
                var top = (float)box.Top;
                var right = (float)box.Right;
                var bottom = (float)box.Bottom;
                path.BeginFigure(left, bottom);
                path.AddLine(right, top);
                path.EndFigure(CanvasFigureLoop.Open);

                // A head at the tip, rather than two stubs around the corner — so it
                // reads as pointing up and right at any size.
                path.BeginFigure(right - (size * 0.45f), top);
                path.AddLine(right, top);
                path.AddLine(right, top + (size * 0.45f));
                path.EndFigure(CanvasFigureLoop.Open);
            }),
            CursorBadge.Square or CursorBadge.Checkerboard => CanvasGeometry.CreateRectangle(session, box),
            CursorBadge.Circle or CursorBadge.Step => CanvasGeometry.CreateEllipse(session, (float)(box.Left + box.Right) / 2, (float)(box.Top + box.Bottom) / 2, (float)(box.Right - box.Left) / 2, (float)(box.Bottom - box.Top) / 2),
            CursorBadge.Line => Path(session, path =>
            {
                path.BeginFigure((float)box.Left, (float)box.Bottom);
                path.AddLine((float)box.Right, (float)box.Top);
                path.EndFigure(CanvasFigureLoop.Open);
            }),
            CursorBadge.Glyph => FittedGlyph(session, look.Glyph, box),
            _ => null,
        };
        // A badge kind with no shape draws nothing, neither outline nor inner cells.
        if (shape is null)
        {
            return;
        }

        using var cells = look.Badge switch
        {
            CursorBadge.Checkerboard => Checkers(session, box),
            CursorBadge.Step => StepNumber(session, box, s),
            _ => null,
        };

        if (look.Badge == CursorBadge.Glyph)
        {
            // A glyph is filled black over a white outline, with no thin black border.
            session.DrawGeometry(shape, MarkRenderer.White, 2 * s);
            session.FillGeometry(shape, Black);
            return;
        }

        // The white halo goes under every part first; the black outline and cells go on top so
        // black never meets black edges from a neighbouring part.
        session.DrawGeometry(shape, MarkRenderer.White, (Stroke + (2 * Halo)) * s);
        if (cells is not null)
        {
            session.DrawGeometry(cells, MarkRenderer.White, Stroke * 2 * s);
        }

        session.DrawGeometry(shape, Black, 1 * s);
        if (cells is not null)
        {
            session.FillGeometry(cells, Black);
        }
    }

    /// <summary>The two dark cells of a checkerboard over <paramref name="box"/>'s diagonal.</summary>
    private static CanvasGeometry Checkers(ICanvasResourceCreator device, Rect box)
    {
        var halfWidth = (float)box.Width / 2;
        var halfHeight = (float)box.Height / 2;
        using var leftTop = CanvasGeometry.CreateRectangle(device, (float)box.X, (float)box.Y, halfWidth, halfHeight);
        using var rightBottom = CanvasGeometry.CreateRectangle(device, (float)box.X + halfWidth, (float)box.Y + halfHeight, halfWidth, halfHeight);

        // Top-left and bottom-right quarters joined, so the two light quarters stay open.
        return leftTop.CombineWith(rightBottom, Matrix3x2.Identity, CanvasGeometryCombine.Union);
    }

    /// <summary>
    /// The step badge's "1", in bold Segoe UI, centred on the badge.
    /// </summary>
    private static CanvasGeometry StepNumber(CanvasDrawingSession session, Rect box, float s)
    {
        using var format = new CanvasTextFormat { FontFamily = "Segoe UI", FontSize = 6 * s, FontWeight = Bold };
        // The 100 × 100 layout box only has to hold one digit; the result is re-placed by its ink
        // bounds below.
        using var layout = new CanvasTextLayout(session, "1", format, 100, 100);
        using var digit = CanvasGeometry.CreateText(layout);
        var bounds = digit.ComputeBounds();

        // Centred by the ink, not the line box — the advance includes inter-letter space.
        var offset = new Vector2(
            (float)(box.X + (box.Width / 2) - (bounds.X + (bounds.Width / 2))),
            (float)(box.Y + (box.Height / 2) - (bounds.Y + (bounds.Height / 2))));

        return digit.Transform(Matrix3x2.CreateTranslation(offset));
    }

    /// <summary>
    /// Fitted to the badge by its ink, not by the em square.
    /// </summary>
    private static CanvasGeometry FittedGlyph(CanvasDrawingSession session, string glyph, Rect box)
    {
        var (shape, ink) = GlyphShape(session, glyph);
        using var outline = shape;
        // The smaller ratio fits the ink inside the box on both axes and keeps its aspect, so a
        // wide glyph is limited by width.
        var ratio = (float)Math.Min(box.Width / ink.Width, box.Height / ink.Height);
        var centre = new Vector2((float)(box.X + (box.Width / 2)), (float)(box.Y + (box.Height / 2)));
        var middle = new Vector2((float)(ink.X + (ink.Width / 2)), (float)(ink.Y + (ink.Height / 2)));

        // Centre of the ink to the origin, scale, then to the box centre, so scaling leaves the
        // glyph centred.
        return shape.Transform(Matrix3x2.CreateTranslation(-middle) * Matrix3x2.CreateScale(ratio) * Matrix3x2.CreateTranslation(centre));
    }

    /// <summary>The glyph's outline at font size 64, and its ink bounds.</summary>
    private static (CanvasGeometry Shape, Rect Ink) GlyphShape(CanvasDrawingSession session, string glyph)
    {
        using var format = new CanvasTextFormat { FontFamily = "Segoe Fluent Icons", FontSize = 64 };
        // The layout box is wider than one icon at size 64; callers place the shape by its ink
        // bounds, not by this box.
        using var layout = new CanvasTextLayout(session, glyph, format, 200, 200);
        var shape = CanvasGeometry.CreateText(layout);

        return (shape, shape.ComputeBounds());
    }

    private static CanvasGeometry Path(ICanvasResourceCreator device, Action<CanvasPathBuilder> build)
    {
        using var builder = new CanvasPathBuilder(device);
        build(builder);
        return CanvasGeometry.CreatePath(builder);
    }

    /// <summary>
    /// Un-premultiplies a premultiplied BGRA block in place, so the result carries
    /// straight colour.
    /// </summary>
    private static byte[] Straight(byte[] pixels)
    {
        for (var i = 0; i < pixels.Length; i += 4)
        {
            var alpha = pixels[i + 3];
            // Fully clear and fully opaque pixels are already the same in both forms, and zero
            // alpha would divide by zero.
            if (alpha is 0 or 255)
            {
                continue;
            }

            for (var channel = i; channel < i + 3; channel++)
            {
                // A rounded premultiplied value can come out above alpha, so the result is capped
                // at 255.
                pixels[channel] = (byte)Math.Min(255, pixels[channel] * 255 / alpha);
            }
        }

        return pixels;
    }
}
