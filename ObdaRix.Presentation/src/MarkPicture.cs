using System.Drawing;
using Microsoft.Graphics.Canvas;
using Windows.Graphics.DirectX;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// Bytes and a Win2D bitmap for a <see cref="StillPicture"/>, cached where anything can
/// reuse them, together with the eraser's pixelated copies of it.
/// </summary>
internal sealed class MarkPicture
{
    /// <summary>BGRA — the format the capture bitmap is read back as and the capture pool renders in.</summary>
    private const int BytesPerPixel = 4;

    private readonly byte[] pixels;
    private Microsoft.Graphics.Canvas.CanvasBitmap? bitmap;
    private readonly Dictionary<Mark, Microsoft.Graphics.Canvas.CanvasBitmap> pixelated = [];

    public MarkPicture(StillPicture picture, double scale)
    {
        pixels = picture.Pixels;
        PixelWidth = picture.Width;
        PixelHeight = picture.Height;
        Scale = (float)scale;
    }

    public int PixelWidth { get; }
    public int PixelHeight { get; }

    /// <summary>How the picture's pixels map onto drawing coordinates.</summary>
    public float Scale { get; }

    private float Dpi => 96 * Scale;

    public Microsoft.Graphics.Canvas.CanvasBitmap Bitmap(Microsoft.Graphics.Canvas.CanvasDevice device)
    {
        // A bitmap belongs to the device that made it; after a device change, or on first use,
        // every cached bitmap is released and this one is remade.
        if (bitmap?.Device != device)
        {
            Release();
            bitmap = Create(device, pixels, PixelWidth, PixelHeight);
        }

        return bitmap;
    }

    /// <summary>
    /// The eraser's mosaic over the mark's box, and the area to draw it in. It is
    /// cached per mark and made again when the device changes.
    /// </summary>
    public (Microsoft.Graphics.Canvas.CanvasBitmap Bitmap, RectangleF Area)? Pixelated(
        Microsoft.Graphics.Canvas.CanvasDevice device, Mark mark)
    {
        var window = PixelArea(mark.Box);
        // A box wholly outside the capture, or too thin to cover a whole pixel, has no mosaic.
        if (window.Width <= 0 || window.Height <= 0)
        {
            return null;
        }

        // Keyed by the mark itself, so a mark that compares equal reuses the mosaic; one made on
        // another device is rebuilt.
        if (!pixelated.TryGetValue(mark, out var cached) || cached.Device != device)
        {
            // The window's own pixels, so the block grid starts where the box does.
            var stride = window.Width * BytesPerPixel;
            var copy = new byte[stride * window.Height];
            for (var row = 0; row < window.Height; row++)
            {
                // Row by row, since the source stride is the capture's width, not the window's.
                Array.Copy(pixels, ((window.Top + row) * PixelWidth + window.Left) * BytesPerPixel, copy, row * stride, stride);
            }

            // Blocks are laid over the whole copy with origin 0,0, so the grid lines up with the
            // mark's box, not the capture.
            Domain.Pixelation.Apply(copy, window.Width, window.Height, stride, new Rectangle(0, 0, window.Width, window.Height), mark.Style.Metrics.PixelBlock);
            cached = pixelated[mark] = Create(device, copy, window.Width, window.Height);
        }

        // The area is in drawing coordinates: pixel edges divided by the scale, e.g. left 300 at
        // scale 1.5 gives 200.
        return (cached, new RectangleF(window.Left / Scale, window.Top / Scale, window.Width / Scale, window.Height / Scale));
    }

    public void KeepOnly(IEnumerable<Mark> marks)
    {
        // Listed first because the dictionary cannot change while its keys are being enumerated.
        foreach (var stale in pixelated.Keys.Except(marks).ToList())
        {
            pixelated[stale].Dispose();
            pixelated.Remove(stale);
        }
    }

    /// <summary>
    /// The whole pixel cells a box covers, clipped to the capture.
    /// </summary>
    private Rectangle PixelArea(RectangleF points)
    {
        // Each edge rounds to the nearest pixel edge on its own, so a box is widened or narrowed
        // by at most half a pixel per side.
        var window = Rectangle.FromLTRB(
            (int)MathF.Round(points.Left * Scale),
            (int)MathF.Round(points.Top * Scale),
            (int)MathF.Round(points.Right * Scale),
            (int)MathF.Round(points.Bottom * Scale));
        // Clipped so the copy never reads outside the capture; the result may be empty.
        window.Intersect(new Rectangle(0, 0, PixelWidth, PixelHeight));
        return window;
    }

    /// <summary>
    /// At the picture's own Dpi, so its pixels map one to one onto drawing coordinates.
    /// </summary>
    private Microsoft.Graphics.Canvas.CanvasBitmap Create(Microsoft.Graphics.Canvas.CanvasDevice device, byte[] bytes, int width, int height) =>
        Microsoft.Graphics.Canvas.CanvasBitmap.CreateFromBytes(device, bytes, width, height, DirectXPixelFormat.B8G8R8A8UIntNormalized, Dpi, CanvasAlphaMode.Premultiplied);

    public void Release()
    {
        bitmap?.Dispose();
        bitmap = null;
        // Every mosaic goes with the bitmap, since they share the device.
        KeepOnly([]);
    }
}
