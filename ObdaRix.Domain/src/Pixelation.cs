using System.Drawing;

namespace ObdaRix.Domain;

/// <summary>
/// The pixelate tool's effect, the same on every surface: each block of
/// blockSize square inside the markup's clip becomes the plain average of its
/// pixels, entirely opaque, so the content underneath is destroyed rather
/// than merely dimmed. Native macOS never blurred at all — CoreImage's
/// CIPixellate piled premultiplied translucent squares over transparency,
/// which landed washed out; every surface paints this average instead.
/// </summary>
public static partial class Pixelation
{
    private const int BytesPerPixel = 4;

    /// <summary>
    /// Pixelates the rectangle inside a BGRA image of straight alpha, clipped
    /// to the image.
    /// </summary>
    public static void Apply(Span<byte> pixels, int width, int height, int stride, Rectangle area, int block)
    {
        // The Intersect call happens before the loop. Because of it, a rectangle that is partly or
        // wholly outside the image never indexes past the buffer, and a rectangle with no overlap
        // becomes empty so that no block is filled.
        area.Intersect(new Rectangle(0, 0, width, height));

        // Blocks are tiled from the area's own top-left corner, not from the image origin. Any
        // block at the right or bottom edge is cut short. A block of zero or less would never
        // advance.
        for (var top = area.Top; top < area.Bottom; top += block)
        {
            for (var left = area.Left; left < area.Right; left += block)
            {
                // The bounds handed to Fill have already been clipped, so a partial block at an
                // edge averages only the pixels inside it.
                Fill(pixels, stride, Rectangle.FromLTRB(
                    left,
                    top,
                    Math.Min(left + block, area.Right),
                    Math.Min(top + block, area.Bottom)));
            }
        }
    }
}
