/*
 * Turns a captured picture and its marks into Win2D drawing, either on a caller's session through
 * a given transform or flattened into a cropped SoftwareBitmap. Draw first records the picture and
 * its pixelated patches into a command list. DrawStill then multiplies that list by the
 * highlighter strokes. The remaining marks are drawn in list order, each with a wider outline pass
 * under its colour pass. Text measuring and text drawing both go through Layout, TextFormat and
 * TextPadding, so a measured box matches the drawn one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using ObdaRix.Domain;
using Windows.Graphics.Imaging;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Windows.Graphics.DirectX.Direct3D11;

namespace ObdaRix.Presentation;

/// <summary>The one translator from the domain document to Win2D artwork; callers supply the transform.</summary>
internal static class MarkRenderer
{
    /// <summary>
    /// Round caps and joins keep stroke ends and the corners of text edges from showing square.
    /// </summary>
    private static readonly CanvasStrokeStyle Round = new() { StartCap = CanvasCapStyle.Round, EndCap = CanvasCapStyle.Round, LineJoin = CanvasLineJoin.Round };
    private static readonly CanvasStrokeStyle Dashed = new() { DashStyle = CanvasDashStyle.Dash };
    internal static readonly Windows.UI.Color Transparent = Windows.UI.Color.FromArgb(0, 255, 255, 255);
    internal static readonly Windows.UI.Color White = Windows.UI.Color.FromArgb(255, 255, 255, 255);
    private static readonly Windows.UI.Text.FontWeight SemiBold = new() { Weight = 600 };

    /// <summary>Renders a captured frame's marks into a bitmap, cropped and scaled by the picture's scale.</summary>
    public static async Task<SoftwareBitmap> FlattenAsync(MarkPicture picture, IReadOnlyList<Mark> marks, System.Drawing.RectangleF crop)
    {
        var device = CanvasDevice.GetSharedDevice();
        // The crop times the picture scale, rounded, never below one pixel: a crop 200.4 wide at
        // scale 1.5 gives 300.6, so 301 pixels, and a zero-width crop still gives 1.
        var width = Math.Max(1, (int)MathF.Round(crop.Width * picture.Scale));
        var height = Math.Max(1, (int)MathF.Round(crop.Height * picture.Scale));
        // At 96 DPI one DIP is one pixel, so the target matches the computed pixel size.
        using var target = new CanvasRenderTarget(device, width, height, 96);
        using (var session = target.CreateDrawingSession())
        {
            session.Clear(Transparent);
            Draw(session, picture, marks, crop,
                Matrix3x2.CreateTranslation(-crop.X, -crop.Y) * Matrix3x2.CreateScale(picture.Scale), null);
        }
        // The drawing session was disposed in the block above, so all drawing is finished before
        // the surface is copied.
        return await SoftwareBitmap.CreateCopyFromSurfaceAsync(target, BitmapAlphaMode.Premultiplied);
    }

    /// <summary>
    /// Draws the picture with its pixelated areas and highlighters, then every other mark
    /// except the hidden one, through toTarget and clipped to the crop.
    /// </summary>
    public static void Draw(CanvasDrawingSession session, MarkPicture picture, IReadOnlyList<Mark> marks, System.Drawing.RectangleF crop, Matrix3x2 toTarget, int? hidden)
    {
        // With the transform set first, the layer, images and marks below all take page
        // coordinates.
        session.Transform = toTarget;
        var device = session.Device;
        var bounds = Rect(crop);
        // The layer clips everything drawn in this method to the crop and stays open until the
        // method returns.
        using var _ = session.CreateLayer(1, bounds);
        // The still command list holds the picture and its pixelated patches so it can serve as
        // the blend background in DrawStill.
        using var still = new CanvasCommandList(session);
        using (var stillSession = still.CreateDrawingSession())
        {
            // Source and destination are the same rectangle, so only the cropped part is drawn, in
            // place; nearest-neighbour keeps pixels hard-edged when scaled.
            stillSession.DrawImage(picture.Bitmap(device), bounds, bounds, 1, CanvasImageInterpolation.NearestNeighbor);
            // Patches go on in list order over the picture; a mark for which Pixelated yields no
            // pair is skipped.
            foreach (var mark in marks.Where(mark => mark.Kind == MarkupTool.Pixelate))
                if (picture.Pixelated(device, mark) is (var pixelated, var pixelBounds))
                    stillSession.DrawImage(pixelated, Rect(pixelBounds), pixelated.Bounds, 1, CanvasImageInterpolation.NearestNeighbor);
        }
        picture.KeepOnly(marks);
        DrawStill(session, still, marks.Where(mark => mark.Kind == MarkupTool.Highlighter).ToList());
        // Marks draw in list order, so later ones land on top; the mark whose Id equals hidden is
        // left out.
        foreach (var mark in marks.Where(mark => mark.Id != hidden && mark.Kind is not (MarkupTool.Highlighter or MarkupTool.Pixelate)))
            DrawMark(session, marks, mark);
    }

    /// <summary>Dashed outline and square handles around the selected mark.</summary>
    public static void DrawSelection(CanvasDrawingSession session, Mark mark, Windows.UI.Color accent)
    {
        var box = MarkGeometry.Bounds(mark);
        // Three units of slack on each side keep the dashed outline off the mark's own bounds.
        box.Inflate(3, 3);
        session.DrawRectangle(Rect(box), accent, 1, Dashed);
        foreach (var handle in MarkGeometry.Handles(mark))
        {
            // Each handle is an 8 by 8 square centred on its point.
            var rect = new Windows.Foundation.Rect(handle.X - 4, handle.Y - 4, 8, 8);
            session.FillRectangle(rect, White);
            session.DrawRectangle(rect, accent, 1);
        }
    }

    /// <summary>The laid-out size of a text mark, including its padding.</summary>
    public static System.Drawing.SizeF TextBoxSize(ICanvasResourceCreator creator, string text, MarkupStyle style)
    {
        using var layout = Layout(creator, text, style);
        var padding = TextPadding(style);
        // Padding is added on both sides, so with TextSize 20 a label grows by 16 across and 8
        // down.
        return new System.Drawing.SizeF((float)layout.LayoutBounds.Width + padding.X * 2, (float)layout.LayoutBounds.Height + padding.Y * 2);
    }

    /// <summary>The gap between the ink and a backed label's edge: nothing when unbacked, a little more horizontally.</summary>
    public static Vector2 TextPadding(MarkupStyle style)
    {
        if (style.TextLook != TextLook.Label) return Vector2.Zero;
        // Horizontal padding is 0.4 of the text size and vertical padding is 0.2: at size 20 that
        // is 8 and 4.
        return new Vector2((float)style.Metrics.TextSize * 0.4f, (float)style.Metrics.TextSize * 0.2f);
    }

    /// <summary>Draws the still layer, multiplied by the highlighter strokes when there are any.</summary>
    private static void DrawStill(CanvasDrawingSession session, CanvasCommandList still, IReadOnlyList<Mark> highlighters)
    {
        // With no highlighters the still layer is drawn as is, with no effect.
        if (highlighters.Count == 0) { session.DrawImage(still); return; }
        using var highlit = new CanvasCommandList(session);
        using (var layer = highlit.CreateDrawingSession())
            foreach (var mark in highlighters) Stroke(layer, mark, Colour(mark), MarkGeometry.StrokeWidth(mark));
        // Multiply lets highlighter colour tint the picture and its patches rather than cover
        // them, so the underlying detail still shows through.
        using var composite = new BlendEffect
        {
            Mode = BlendEffectMode.Multiply,
            Background = still,
            Foreground = highlit
        };
        session.DrawImage(composite);
    }

    private static void DrawMark(CanvasDrawingSession session, IReadOnlyList<Mark> marks, Mark mark)
    {
        var colour = Colour(mark);
        var contrast = mark.Style.Colour.Contrast;
        // The outline uses the contrast colour at its own opacity, while the fill is fully opaque.
        var outline = ColourOf(contrast.Colour, contrast.Opacity);
        var width = MarkGeometry.StrokeWidth(mark);
        switch (mark.Kind)
        {
            case MarkupTool.Arrow:
                var outlined = MarkGeometry.ArrowOutline(mark.First, mark.Last, width);
                // When ArrowOutline returns no points, nothing is drawn for the arrow.
                if (outlined.Length == 0) return;
                using (var geometry = CanvasGeometry.CreatePolygon(session, outlined))
                {
                    // The 2-wide edge goes down first and the fill then covers its inner half,
                    // which leaves a one-unit rim.
                    session.DrawGeometry(geometry, outline, 2);
                    session.FillGeometry(geometry, colour);
                }
                break;
            case MarkupTool.Line:
            case MarkupTool.Pencil:
                // The outline pass is two units wider, so one unit of it shows on each side of the
                // coloured stroke.
                Stroke(session, mark, outline, width + 2);
                Stroke(session, mark, colour, width);
                break;
            case MarkupTool.Rectangle:
                session.DrawRectangle(Rect(mark.Box), outline, width + 2);
                session.DrawRectangle(Rect(mark.Box), colour, width);
                break;
            case MarkupTool.Oval:
                // Centre and radii come from the box: a box at (10, 20) sized 40 by 30 gives
                // centre (30, 35) and radii 20 and 15.
                var centre = new Vector2(mark.Box.X + mark.Box.Width / 2, mark.Box.Y + mark.Box.Height / 2);
                var radii = new Vector2(mark.Box.Width / 2, mark.Box.Height / 2);
                session.DrawEllipse(centre, radii.X, radii.Y, outline, width + 2);
                session.DrawEllipse(centre, radii.X, radii.Y, colour, width);
                break;
            case MarkupTool.Steps:
                var radius = (float)mark.Style.Metrics.Badge / 2;
                // The contrast disc is one unit larger in radius, so it forms a ring around the
                // badge.
                session.FillCircle(mark.First, radius + 1, outline);
                session.FillCircle(mark.First, radius, colour);
                // The layout is the square around the circle, and the number is centred in it both
                // ways.
                using (var badge = new CanvasTextLayout(session, MarkupSnapshot.StepNumber(marks, mark).ToString(), TextFormat(radius), radius * 2, radius * 2))
                {
                    badge.HorizontalAlignment = CanvasHorizontalAlignment.Center;
                    badge.VerticalAlignment = CanvasVerticalAlignment.Center;
                    // The layout's origin is the top-left corner of that square, one radius up and
                    // left of the centre.
                    session.DrawTextLayout(badge, mark.First - new Vector2(radius), ColourOf(contrast.Colour));
                }
                break;
            case MarkupTool.Text:
                DrawText(session, mark, colour, outline);
                break;
            case MarkupTool.Pixelate:
            case MarkupTool.Highlighter:
                break;
        }
    }

    private static void DrawText(CanvasDrawingSession session, Mark mark, Windows.UI.Color colour, Windows.UI.Color edge)
    {
        // An empty text mark draws nothing.
        if (mark.Text.Length == 0) return;
        var style = mark.Style;
        using var layout = Layout(session, mark.Text, style);
        using var geometry = CanvasGeometry.CreateText(layout);
        // The glyphs move to the mark's first point plus the padding, so a label's ink sits inside
        // its plate.
        using var glyphs = geometry.Transform(Matrix3x2.CreateTranslation(mark.First + TextPadding(style)));
        switch (style.TextLook)
        {
            case TextLook.Outlined:
                // Wide round stroke first so the fill covers its inner half; outside, the edge reads as a ring.
                session.DrawGeometry(glyphs, edge, (float)style.Metrics.Stroke * 2, Round);
                session.FillGeometry(glyphs, colour);
                break;
            case TextLook.Label:
                var corner = (float)style.Metrics.TextSize * 0.3f;
                var frame = mark.Box;
                // Growing the frame by half a unit puts the 1-wide border just outside the plate's
                // filled edge.
                frame.Inflate(0.5f, 0.5f);
                session.DrawRoundedRectangle(Rect(frame), corner, corner, edge, 1);
                session.FillRoundedRectangle(Rect(mark.Box), corner, corner, colour);
                // The ink takes the contrast colour so it reads against the plate.
                session.FillGeometry(glyphs, ColourOf(style.Colour.Contrast.Colour));
                break;
            default:
                // Looks other than Outlined and Label get a fixed 2-wide edge under the fill.
                session.DrawGeometry(glyphs, edge, 2, Round);
                session.FillGeometry(glyphs, colour);
                break;
        }
    }

    /// <summary>One round stroke through a mark's own points, smoothed where there's a course.</summary>
    private static void Stroke(CanvasDrawingSession session, Mark mark, Windows.UI.Color colour, float width)
    {
        // A line runs straight from its first point to its last.
        Vector2[] curve = mark.Kind == MarkupTool.Line ? [mark.First, mark.Last] : MarkGeometry.Smoothed(mark.Points);
        // A single point becomes a dot whose diameter is the stroke width.
        if (curve.Length == 1) { session.FillCircle(curve[0], width / 2, colour); return; }
        using var path = new CanvasPathBuilder(session);
        path.BeginFigure(curve[0]);
        // Points are joined by straight segments, so any smoothness comes from
        // MarkGeometry.Smoothed.
        foreach (var point in curve.Skip(1)) path.AddLine(point);
        path.EndFigure(CanvasFigureLoop.Open);
        using var geometry = CanvasGeometry.CreatePath(path);
        session.DrawGeometry(geometry, colour, width, Round);
    }

    /// <summary>
    /// With a zero requested size and no wrapping, the layout's bounds reflect the text alone.
    /// </summary>
    private static CanvasTextLayout Layout(ICanvasResourceCreator creator, string text, MarkupStyle style) => new(creator, text, TextFormat(style.Metrics.TextSize), 0, 0);

    private static Windows.UI.Color Colour(Mark mark) => ColourOf(mark.Style.Colour.Rgb);

    /// <summary>A mark colour at a given opacity.</summary>
    public static Windows.UI.Color ColourOf(MarkRgb rgb, double opacity = 1) => Windows.UI.Color.FromArgb((byte)Math.Round(opacity * 255), rgb.R, rgb.G, rgb.B);

    /// <summary>The same family at the label's own size, so a measured box and a drawn one always agree.</summary>
    public static CanvasTextFormat TextFormat(double size) => new()
    {
        FontFamily = "Segoe UI",
        FontSize = (float)size,
        FontWeight = SemiBold,
        WordWrapping = CanvasWordWrapping.NoWrap
    };

    /// <summary>
    /// Converts to a Windows.Foundation.Rect, keeping its origin and size.
    /// </summary>
    private static Windows.Foundation.Rect Rect(System.Drawing.RectangleF rect) => new(rect.X, rect.Y, rect.Width, rect.Height);
}
