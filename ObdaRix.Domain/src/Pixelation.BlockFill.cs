using System.Drawing;

namespace ObdaRix.Domain;

public static partial class Pixelation
{
    /// <summary>
    /// Paints one block, already clipped to the image, with the plain average of its pixels'
    /// blue, green and red, entirely opaque.
    /// </summary>
    private static void Fill(Span<byte> pixels, int stride, Rectangle block)
    {
        long blue = 0, green = 0, red = 0;
        long count = (long)block.Width * block.Height;
        for (var y = block.Top; y < block.Bottom; y++)
        {
            var row = pixels.Slice(y * stride + block.Left * BytesPerPixel, block.Width * BytesPerPixel);
            for (var x = 0; x < row.Length; x += BytesPerPixel)
            {
                blue += row[x];
                green += row[x + 1];
                red += row[x + 2];
            }
        }
        byte b = (byte)(blue / count), g = (byte)(green / count), r = (byte)(red / count);
        for (var y = block.Top; y < block.Bottom; y++)
        {
            var row = pixels.Slice(y * stride + block.Left * BytesPerPixel, block.Width * BytesPerPixel);
            for (var x = 0; x < row.Length; x += BytesPerPixel)
            {
                row[x] = b;
                row[x + 1] = g;
                row[x + 2] = r;
                row[x + 3] = byte.MaxValue;
            }
        }
    }
}
