// Stand-in for Win2D (namespace Microsoft.Graphics.Canvas), used where the real library can't be had:
// Win2D draws through Direct2D on Windows only. Only the members ObdaRix.Presentation calls, with the
// real signatures; nothing is drawn, objects only keep what they are given.
using System.Numerics;
using Windows.Foundation;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Effects;
using Windows.UI;

namespace Microsoft.Graphics.Canvas;

public interface ICanvasResourceCreator
{
    CanvasDevice Device { get; }
}

public interface ICanvasImage : IDisposable, IGraphicsEffectSource
{
}

public enum CanvasAlphaMode
{
    Premultiplied = 0,
}

public enum CanvasImageInterpolation
{
    NearestNeighbor = 0,
}

public sealed class CanvasDevice : ICanvasResourceCreator, IDisposable
{
    private static readonly CanvasDevice Shared = new();

    public CanvasDevice Device => this;

    public static CanvasDevice GetSharedDevice() => Shared;

    public void Dispose()
    {
    }
}

public class CanvasBitmap : ICanvasImage, ICanvasResourceCreator, IDirect3DSurface
{
    private readonly byte[] pixels;
    private readonly int pixelWidth;
    private readonly int pixelHeight;
    private readonly float dpi;

    internal CanvasBitmap(ICanvasResourceCreator resourceCreator, byte[] pixels, int pixelWidth, int pixelHeight, float dpi)
    {
        Device = resourceCreator.Device;
        this.pixels = pixels;
        this.pixelWidth = pixelWidth;
        this.pixelHeight = pixelHeight;
        this.dpi = dpi;
    }

    public CanvasDevice Device { get; }

    public Rect Bounds => new(0, 0, pixelWidth * 96 / dpi, pixelHeight * 96 / dpi);

    public Direct3DSurfaceDescription Description => new()
    {
        Width = pixelWidth,
        Height = pixelHeight,
        Format = DirectXPixelFormat.B8G8R8A8UIntNormalized,
    };

    /// <summary>
    /// This stub ignores format and alpha, and Description always reports B8G8R8A8, unlike Win2D,
    /// which keeps the format it is given.
    /// </summary>
    public static CanvasBitmap CreateFromBytes(ICanvasResourceCreator resourceCreator, byte[] bytes, int widthInPixels, int heightInPixels,
        DirectXPixelFormat format, float dpi, CanvasAlphaMode alpha) =>
        new(resourceCreator, (byte[])bytes.Clone(), widthInPixels, heightInPixels, dpi);

    /// <summary>
    /// This stub returns only the bytes it was given, so a render target stays all zero after
    /// drawing, unlike Win2D, which returns the drawn pixels.
    /// </summary>
    public byte[] GetPixelBytes() => (byte[])pixels.Clone();

    public void Dispose()
    {
    }
}

public sealed class CanvasRenderTarget : CanvasBitmap
{
    public CanvasRenderTarget(ICanvasResourceCreator resourceCreator, float width, float height, float dpi)
        : base(resourceCreator, new byte[Pixels(width, dpi) * Pixels(height, dpi) * 4], Pixels(width, dpi), Pixels(height, dpi), dpi)
    {
    }

    public CanvasDrawingSession CreateDrawingSession() => new(Device);

    private static int Pixels(float dips, float dpi) => (int)Math.Round(dips * dpi / 96);
}

public sealed class CanvasCommandList : ICanvasImage, ICanvasResourceCreator
{
    public CanvasCommandList(ICanvasResourceCreator resourceCreator)
    {
        Device = resourceCreator.Device;
    }

    public CanvasDevice Device { get; }

    public CanvasDrawingSession CreateDrawingSession() => new(Device);

    public void Dispose()
    {
    }
}

public sealed class CanvasActiveLayer : IDisposable
{
    internal CanvasActiveLayer()
    {
    }

    public void Dispose()
    {
    }
}

/// <summary>Takes every drawing call and draws nothing: there is no Direct2D here.</summary>
public sealed class CanvasDrawingSession : ICanvasResourceCreator, IDisposable
{
    internal CanvasDrawingSession(CanvasDevice device)
    {
        Device = device;
    }

    public CanvasDevice Device { get; }

    public Matrix3x2 Transform { get; set; } = Matrix3x2.Identity;

    public void Clear(Color color)
    {
    }

    public CanvasActiveLayer CreateLayer(float opacity, Rect clipRectangle) => new();

    public void DrawImage(ICanvasImage image)
    {
    }

    public void DrawImage(CanvasBitmap bitmap, Rect destinationRectangle, Rect sourceRectangle, float opacity, CanvasImageInterpolation interpolation)
    {
    }

    public void DrawLine(Vector2 point0, Vector2 point1, Color color, float strokeWidth)
    {
    }

    public void DrawRectangle(Rect rect, Color color, float strokeWidth)
    {
    }

    public void DrawRectangle(Rect rect, Color color, float strokeWidth, Geometry.CanvasStrokeStyle strokeStyle)
    {
    }

    public void FillRectangle(Rect rect, Color color)
    {
    }

    public void DrawRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color, float strokeWidth)
    {
    }

    public void FillRoundedRectangle(Rect rect, float radiusX, float radiusY, Color color)
    {
    }

    public void DrawEllipse(Vector2 centerPoint, float radiusX, float radiusY, Color color, float strokeWidth)
    {
    }

    public void FillCircle(Vector2 centerPoint, float radius, Color color)
    {
    }

    public void DrawGeometry(Geometry.CanvasGeometry geometry, Color color, float strokeWidth)
    {
    }

    public void DrawGeometry(Geometry.CanvasGeometry geometry, Color color, float strokeWidth, Geometry.CanvasStrokeStyle strokeStyle)
    {
    }

    public void FillGeometry(Geometry.CanvasGeometry geometry, Color color)
    {
    }

    public void DrawTextLayout(Text.CanvasTextLayout textLayout, Vector2 point, Color color)
    {
    }

    public void Dispose()
    {
    }
}
