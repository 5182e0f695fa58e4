// Stand-in for Win2D (namespace Microsoft.Graphics.Canvas.Geometry), used where the real library can't be
// had: Win2D's geometry runs on Direct2D on Windows only. Only the members ObdaRix.Presentation calls,
// with the real signatures; a geometry keeps just its bounding box.
using System.Numerics;
using Microsoft.Graphics.Canvas.Text;
using Windows.Foundation;

namespace Microsoft.Graphics.Canvas.Geometry;

public enum CanvasFigureLoop
{
    Open = 0,
}

public enum CanvasGeometryCombine
{
    Union = 0,
}

public enum CanvasCapStyle
{
    Round = 2,
}

public enum CanvasLineJoin
{
    Round = 2,
}

public enum CanvasDashStyle
{
    Dash = 1,
}

public sealed class CanvasStrokeStyle : IDisposable
{
    public CanvasCapStyle StartCap { get; set; }

    public CanvasCapStyle EndCap { get; set; }

    public CanvasLineJoin LineJoin { get; set; }

    public CanvasDashStyle DashStyle { get; set; }

    public void Dispose()
    {
    }
}

public sealed class CanvasPathBuilder : IDisposable
{
    private readonly List<Vector2> points = [];

    public CanvasPathBuilder(ICanvasResourceCreator resourceCreator)
    {
        Device = resourceCreator.Device;
    }

    internal CanvasDevice Device { get; }

    internal IReadOnlyList<Vector2> Points => points;

    public void BeginFigure(Vector2 startPoint) => points.Add(startPoint);

    public void BeginFigure(float startX, float startY) => points.Add(new Vector2(startX, startY));

    public void AddLine(Vector2 endPoint) => points.Add(endPoint);

    public void AddLine(float x, float y) => points.Add(new Vector2(x, y));

    public void EndFigure(CanvasFigureLoop figureLoop)
    {
    }

    public void Dispose()
    {
    }
}

public sealed class CanvasGeometry : IDisposable
{
    private readonly Rect bounds;

    private CanvasGeometry(CanvasDevice device, Rect bounds)
    {
        Device = device;
        this.bounds = bounds;
    }

    public CanvasDevice Device { get; }

    public static CanvasGeometry CreateRectangle(ICanvasResourceCreator resourceCreator, Rect rect) => new(resourceCreator.Device, rect);

    public static CanvasGeometry CreateRectangle(ICanvasResourceCreator resourceCreator, float x, float y, float w, float h) =>
        new(resourceCreator.Device, new Rect(x, y, w, h));

    public static CanvasGeometry CreateEllipse(ICanvasResourceCreator resourceCreator, float x, float y, float radiusX, float radiusY) =>
        new(resourceCreator.Device, new Rect(x - radiusX, y - radiusY, radiusX * 2, radiusY * 2));

    public static CanvasGeometry CreatePolygon(ICanvasResourceCreator resourceCreator, Vector2[] points) =>
        new(resourceCreator.Device, Around(points));

    public static CanvasGeometry CreatePath(CanvasPathBuilder pathBuilder) => new(pathBuilder.Device, Around(pathBuilder.Points));

    public static CanvasGeometry CreateText(CanvasTextLayout textLayout) => new(textLayout.Device, textLayout.LayoutBounds);

    public Rect ComputeBounds() => bounds;

    /// <summary>
    /// This stub keeps only the box around the old box's transformed corners, so a rotated ellipse
    /// gets looser bounds than Win2D computes.
    /// </summary>
    public CanvasGeometry Transform(Matrix3x2 transformMatrix) =>
        new(Device, Around([
            Vector2.Transform(new Vector2((float)bounds.Left, (float)bounds.Top), transformMatrix),
            Vector2.Transform(new Vector2((float)bounds.Right, (float)bounds.Top), transformMatrix),
            Vector2.Transform(new Vector2((float)bounds.Left, (float)bounds.Bottom), transformMatrix),
            Vector2.Transform(new Vector2((float)bounds.Right, (float)bounds.Bottom), transformMatrix),
        ]));

    /// <summary>
    /// This stub ignores combine and always returns the union of the two bounding boxes, unlike
    /// Win2D, which combines the actual shapes.
    /// </summary>
    public CanvasGeometry CombineWith(CanvasGeometry otherGeometry, Matrix3x2 otherGeometryTransform, CanvasGeometryCombine combine)
    {
        var other = otherGeometry.Transform(otherGeometryTransform).bounds;
        var union = bounds;
        union.Union(other);
        return new CanvasGeometry(Device, union);
    }

    public void Dispose()
    {
    }

    private static Rect Around(IReadOnlyList<Vector2> points)
    {
        if (points.Count == 0)
        {
            return Rect.Empty;
        }

        var left = points.Min(point => point.X);
        var top = points.Min(point => point.Y);
        return new Rect(left, top, points.Max(point => point.X) - left, points.Max(point => point.Y) - top);
    }
}
