using System.Drawing;
using System.Numerics;

namespace ObdaRix.Domain;

/// <summary>The shape maths of the markup tools, kept out of the view (STACK.md, "Geometry and state live in the testable module").</summary>
/// <remarks>
/// One definition of what a mark covers, which a mark was last, and what a drag
/// does to it, shared by the canvas that draws and hit tests, the render that
/// rasterises, and the save that merges. Every size is in image pixels.
/// </remarks>
public static class MarkGeometry
{
    /// <summary>How close, in image pixels, a pointer must come to a mark's outline to pick it.</summary>
    public const float HitTolerance = 4;

    /// <summary>The interval between pencil points, in image pixels.</summary>
    public const float PencilSpacing = 2;

    /// <summary>
    /// Each gap between held pencil points becomes this many curve points, so n points give (n - 1)
    /// * 8 + 1.
    /// </summary>
    private const int CurveSteps = 8;

    /// <summary>The length of an arrow head along its axis, for one stroke width.</summary>
    public static float HeadLength(float stroke) => stroke * 4.5f + 6;

    /// <summary>The filled outline of an arrow from <paramref name="tail"/> to <paramref name="tip"/> at one stroke width.</summary>
    public static Vector2[] ArrowOutline(Vector2 tail, Vector2 tip, float stroke)
    {
        var length = Vector2.Distance(tail, tip);
        // Under half a pixel the axis cannot be normalised without dividing by nearly zero, so no
        // outline is drawn.
        if (length < 0.5f)
        {
            return [];
        }

        var axis = (tip - tail) / length;
        var across = new Vector2(-axis.Y, axis.X);
        // The head never runs past the tail: a 10 pixel arrow at stroke 4 caps its 24 pixel head
        // at 10.
        var head = MathF.Min(HeadLength(stroke), length);
        var neck = tip - axis * head;

        // The shaft narrows from the tail to a tip, while the wings and shoulders set where the
        // head flares out.
        var shaft = stroke * 0.15f;
        var wings = stroke * 0.6f;
        var shoulder = head * 0.45f;
        return
        [
            tail + across * shaft,
            neck + across * wings,
            neck + across * shoulder,
            tip,
            neck - across * shoulder,
            neck - across * wings,
            tail - across * shaft,
        ];
    }

    /// <summary>Snap an end to the nearest 45 degree direction from <paramref name="start"/>, keeping its distance.</summary>
    /// <remarks>Shift held drawing an arrow or a line forces the run onto that axis.</remarks>
    public static Vector2 SnapTo45(Vector2 start, Vector2 end)
    {
        var run = end - start;
        var length = run.Length();
        if (length == 0)
        {
            return end;
        }

        var step = MathF.PI / 4;
        // Rounding the angle to a multiple of pi/4 picks the nearest of eight directions; the
        // length is kept, so the end moves along an arc.
        var angle = MathF.Round(MathF.Atan2(run.Y, run.X) / step) * step;
        return start + new Vector2(MathF.Cos(angle), MathF.Sin(angle)) * length;
    }

    /// <summary>Snap the far corner so the shape spans equal sides from its start corner.</summary>
    public static Vector2 SnapToSquare(Vector2 start, Vector2 end)
    {
        var run = end - start;
        // The longer side wins and each sign is kept, so a drag of (30, -10) becomes (30, -30).
        var side = MathF.Max(MathF.Abs(run.X), MathF.Abs(run.Y));
        return start + new Vector2(run.X < 0 ? -side : side, run.Y < 0 ? -side : side);
    }

    /// <summary>The point a pointer is constrained to with shift held, for the tool and its drag.</summary>
    public static Vector2 Constrain(MarkupTool kind, Vector2 start, Vector2 end) => kind switch
    {
        MarkupTool.Arrow or MarkupTool.Line => SnapTo45(start, end),
        MarkupTool.Rectangle or MarkupTool.Oval or MarkupTool.Pixelate => SnapToSquare(start, end),
        _ => end,
    };

    /// <summary>Whether a freehand point is far enough from the last kept one to be worth a point.</summary>
    public static bool KeepsPencilPoint(Vector2 lastKept, Vector2 next) =>
        Vector2.Distance(lastKept, next) >= PencilSpacing;

    /// <summary>The held points turned into a smooth curve through them.</summary>
    /// <remarks>
    /// Catmull-Rom through the points the pencil held, eight steps per gap, so a
    /// fast stroke does not trail into straight tangents the way the raw path does.
    /// </remarks>
    public static Vector2[] Smoothed(IReadOnlyList<Vector2> points)
    {
        // With fewer than three points there is no neighbour to bend around, so the points are
        // returned as a copy.
        if (points.Count < 3)
        {
            return [.. points];
        }

        var curved = new List<Vector2>((points.Count - 1) * CurveSteps + 1) { points[0] };
        for (var index = 0; index < points.Count - 1; index++)
        {
            // At both ends the missing neighbour is clamped to the end point itself, so the curve
            // still starts and ends on the stroke.
            var before = points[Math.Max(index - 1, 0)];
            var start = points[index];
            var end = points[index + 1];
            var after = points[Math.Min(index + 2, points.Count - 1)];
            // Starting at step 1 skips t = 0, which would repeat the point added before; t = 1
            // lands exactly on the next held point.
            for (var step = 1; step <= CurveSteps; step++)
            {
                curved.Add(CatmullRom(before, start, end, after, step / (float)CurveSteps));
            }
        }

        return curved.ToArray();
    }

    /// <summary>The stroke width a mark is drawn at in image pixels, for its selection outline too.</summary>
    public static float StrokeWidth(Mark mark) => (float)(mark.Kind == MarkupTool.Highlighter
        ? mark.Style.Metrics.Highlighter
        : mark.Style.Metrics.Stroke);

    /// <summary>The rectangle a mark covers in image pixels, its stroke included.</summary>
    public static RectangleF Bounds(Mark mark)
    {
        var metrics = mark.Style.Metrics;
        switch (mark.Kind)
        {
            case MarkupTool.Steps:
                var badge = (float)metrics.Badge / 2f;
                return new RectangleF(mark.First.X - badge, mark.First.Y - badge, badge * 2, badge * 2);
            case MarkupTool.Pencil or MarkupTool.Highlighter:
                var run = Spread(mark.Points);
                run.Inflate(StrokeWidth(mark) / 2, StrokeWidth(mark) / 2);
                return run;
            case MarkupTool.Arrow or MarkupTool.Line:
                var span = mark.Box;
                // A line's round ends reach half the stroke past its points;
                // an arrow's head reaches as far as its shoulders spread.
                var grow = mark.Kind == MarkupTool.Arrow ? HeadLength(StrokeWidth(mark)) * 0.45f : StrokeWidth(mark) / 2;
                span.Inflate(grow, grow);
                return span;
            default:
                return mark.Box;
        }
    }

    /// <summary>Whether a pointer, in image pixels, lands on a mark.</summary>
    /// <remarks>
    /// Shapes are picked by their outline, so a rectangle or an oval does not
    /// swallow clicks over the image inside it, and a line by its whole length.
    /// A badge counts its whole disc, text and the blurs their whole box: a
    /// pointer on an area the eye reads as that mark has meant it.
    /// </remarks>
    public static bool Hits(Mark mark, Vector2 point)
    {
        var reach = StrokeWidth(mark) / 2 + HitTolerance;
        switch (mark.Kind)
        {
            case MarkupTool.Arrow:
                return DistanceToSegment(point, mark.First, mark.Last) <= reach
                    || Vector2.Distance(point, mark.Last) <= HeadLength(StrokeWidth(mark));
            case MarkupTool.Line:
                return DistanceToSegment(point, mark.First, mark.Last) <= reach;
            case MarkupTool.Pencil or MarkupTool.Highlighter:
                if (mark.Points.Length == 1)
                {
                    // A stroke too short to hold two points is a dot wider than the pen.
                    return Vector2.Distance(point, mark.First) <= reach;
                }

                return Enumerable.Range(0, mark.Points.Length - 1).Any(i =>
                    DistanceToSegment(point, mark.Points[i], mark.Points[i + 1]) <= reach);
            case MarkupTool.Rectangle:
                return DistanceToOutline(point, mark.Box) <= reach;
            case MarkupTool.Oval:
                return DistanceToEllipse(point, mark.Box) <= reach;
            case MarkupTool.Steps:
                // Badge is a double, so the comparison is made in double.
                return Vector2.Distance(point, mark.First) <= mark.Style.Metrics.Badge / 2d + HitTolerance;
            default:
                var grown = mark.Box;
                grown.Inflate(HitTolerance, HitTolerance);
                return grown.Contains(point.X, point.Y);
        }
    }

    /// <summary>The mark a click lands on, the topmost being the last drawn.</summary>
    public static Mark? TopmostAt(IReadOnlyList<Mark> marks, Vector2 point) =>
        marks.LastOrDefault(mark => Hits(mark, point));

    /// <summary>The mark a click picks while a tool is active: with no tool any mark, with Text only its own, with a drawing tool none.</summary>
    public static Mark? PickedAt(MarkupTool tool, IReadOnlyList<Mark> marks, Vector2 point)
    {
        var mark = TopmostAt(marks, point);
        return tool switch
        {
            MarkupTool.None => mark,
            MarkupTool.Text => mark is { Kind: MarkupTool.Text } ? mark : null,
            _ => null,
        };
    }

    /// <summary>The handle an adjustment drag of <paramref name="mark"/> grabs at, in image pixels (STACK.md: handles).</summary>
    /// <remarks>
    /// An arrow or a line offers its two endpoints, the rest the corners of their
    /// box. Other kinds offer none: a pencil or a highlighter is adjusted by moving
    /// it whole.
    /// </remarks>
    public static Vector2[] Handles(Mark mark) => mark.Kind switch
    {
        MarkupTool.Arrow or MarkupTool.Line => [mark.First, mark.Last],
        MarkupTool.Rectangle or MarkupTool.Oval or MarkupTool.Pixelate => Corners(mark.Box),
        _ => [],
    };

    /// <summary>The handle a pointer at <paramref name="point"/> picks, or null when it is on none.</summary>
    public static int? HandleAt(Mark mark, Vector2 point)
    {
        // Six image pixels around a handle pick it; where two handles overlap the earlier index
        // wins.
        var index = Array.FindIndex(Handles(mark), handle => Vector2.Distance(handle, point) <= 6);
        return index < 0 ? null : index;
    }

    /// <summary>The mark <paramref name="mark"/> becomes while its <paramref name="handle"/> is dragged to <paramref name="to"/>.</summary>
    /// <remarks>
    /// An endpoint drags alone, the other staying put, with shift holding the
    /// 45 degree axis off it; a corner holds the
    /// opposite one, with shift holding its square.
    /// </remarks>
    public static Mark DragHandle(Mark mark, int handle, Vector2 to, bool constrained)
    {
        if (mark.Kind is MarkupTool.Arrow or MarkupTool.Line)
        {
            var other = handle == 0 ? mark.Last : mark.First;
            var moved = constrained ? Constrain(mark.Kind, other, to) : to;
            return mark with { Points = handle == 0 ? [moved, other] : [other, moved] };
        }

        // Corners run clockwise from top left, so index + 2 modulo 4 is always the opposite
        // corner: 0 holds 2, 1 holds 3.
        var held = Corners(mark.Box)[(handle + 2) % 4];
        // The box is rebuilt from whichever two corners remain, so dragging past the held corner
        // flips the shape without going negative.
        return mark with { Points = [held, constrained ? Constrain(mark.Kind, held, to) : to] };
    }

    /// <summary>The distance from a point to the nearest part of a segment.</summary>
    public static float DistanceToSegment(Vector2 point, Vector2 start, Vector2 end)
    {
        var run = end - start;
        var length = run.LengthSquared();
        // A zero-length segment is treated as its start point, avoiding a division by zero.
        var t = length == 0 ? 0 : Math.Clamp(Vector2.Dot(point - start, run) / length, 0, 1);
        return Vector2.Distance(point, start + run * t);
    }

    private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
    {
        var t2 = t * t;
        var t3 = t2 * t;
        return 0.5f * (2 * p1
            + (p2 - p0) * t
            + (2 * p0 - 5 * p1 + 4 * p2 - p3) * t2
            + (3 * p1 - p0 - 3 * p2 + p3) * t3);
    }

    private static Vector2[] Corners(RectangleF box) =>
    [
        new Vector2(box.Left, box.Top),
        new Vector2(box.Right, box.Top),
        new Vector2(box.Right, box.Bottom),
        new Vector2(box.Left, box.Bottom),
    ];

    /// <summary>The area a freehand stroke's points span.</summary>
    private static RectangleF Spread(IEnumerable<Vector2> points)
    {
        // Starting at the extremes lets the first point set both corners.
        var low = new Vector2(float.MaxValue);
        var high = new Vector2(float.MinValue);
        foreach (var point in points)
        {
            low = Vector2.Min(low, point);
            high = Vector2.Max(high, point);
        }

        return RectangleF.FromLTRB(low.X, low.Y, high.X, high.Y);
    }

    /// <summary>The distance from a point to a rectangle's outline, for the shapes drawn hollow.</summary>
    private static float DistanceToOutline(Vector2 point, RectangleF box)
    {
        var outside = Vector2.Max(new Vector2(box.Left, box.Top) - point, point - new Vector2(box.Right, box.Bottom));
        outside = Vector2.Max(outside, Vector2.Zero);
        // Outside the box, the length of the per-axis overshoot gives the distance to the nearest
        // edge or corner.
        if (outside != Vector2.Zero)
        {
            return outside.Length();
        }

        // Inside, the nearest of the four edges is the distance, so the interior is never a hit
        // beyond the tolerance.
        return MathF.Min(
            MathF.Min(point.X - box.Left, box.Right - point.X),
            MathF.Min(point.Y - box.Top, box.Bottom - point.Y));
    }

    /// <summary>The distance from a point to an ellipse's outline, taken by its value at that point.</summary>
    private static float DistanceToEllipse(Vector2 point, RectangleF box)
    {
        var radius = new Vector2(box.Width / 2, box.Height / 2);
        // A flat box cannot be scaled onto a unit circle, so its outline distance is used instead.
        if (radius.X <= 0 || radius.Y <= 0)
        {
            return DistanceToOutline(point, box);
        }

        var centred = (point - new Vector2(box.Left, box.Top) - radius) / radius;
        // The unit-circle error is scaled back by the smaller radius, which is exact for circles
        // and only approximate for long ovals.
        return MathF.Abs(centred.Length() - 1) * MathF.Min(radius.X, radius.Y);
    }
}
