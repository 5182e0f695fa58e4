using System.Buffers.Binary;
using System.IO.Compression;
using System.IO.Hashing;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

/// <summary>
/// A pointer shape from the driver as a PNG sprite. The driver sends 32-bit shapes: with alpha,
/// or masked colour, where a mask byte of 0xFF means the colour is XOR-ed with the screen. A
/// picture cannot XOR, so such a pixel shows its colour, and a black one nothing.
/// </summary>
internal static class CursorSprites
{
    private const uint MaskedColor = 1;   // IDDCX_CURSOR_SHAPE_TYPE_MASKED_COLOR
    private const uint Alpha = 2;         // IDDCX_CURSOR_SHAPE_TYPE_ALPHA

    private static readonly byte[] Signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];

    /// <summary>Null for an empty shape, a shape of another type, or data shorter than the shape.</summary>
    public static CursorSprite? Build(in IddCursor cursor, ReadOnlySpan<byte> data)
    {
        int width = (int)cursor.Width, height = (int)cursor.Height, pitch = (int)cursor.Pitch;
        if (width <= 0 || height <= 0 || pitch < width * 4 || cursor.ShapeType is not (MaskedColor or Alpha)
            || data.Length < (long)pitch * (height - 1) + width * 4)
            return null;

        // Each row starts with its filter byte (0: none), then RGBA.
        var rows = new byte[height * (1 + width * 4)];
        for (var y = 0; y < height; y++)
        {
            var source = data.Slice(y * pitch, width * 4);
            var target = rows.AsSpan(y * (1 + width * 4) + 1, width * 4);
            for (var x = 0; x < width * 4; x += 4)
            {
                byte blue = source[x], green = source[x + 1], red = source[x + 2], fourth = source[x + 3];
                var alpha = cursor.ShapeType == Alpha ? fourth
                    : fourth == 0 || (red | green | blue) != 0 ? (byte)0xFF : (byte)0;
                target[x] = red;
                target[x + 1] = green;
                target[x + 2] = blue;
                target[x + 3] = alpha;
            }
        }

        return new CursorSprite(Png(width, height, rows), new PixelSize(width, height),
            new PixelSize((int)cursor.HotspotX, (int)cursor.HotspotY));
    }

    private static byte[] Png(int width, int height, byte[] rows)
    {
        using var png = new MemoryStream();
        png.Write(Signature);

        var header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;   // bits per channel
        header[9] = 6;   // RGBA
        Chunk(png, "IHDR", header);

        using (var compressed = new MemoryStream())
        {
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest, leaveOpen: true)) zlib.Write(rows);
            Chunk(png, "IDAT", compressed.ToArray());
        }
        Chunk(png, "IEND", []);
        return png.ToArray();
    }

    private static void Chunk(Stream png, string type, ReadOnlySpan<byte> body)
    {
        Span<byte> length = stackalloc byte[4];
        BinaryPrimitives.WriteInt32BigEndian(length, body.Length);
        png.Write(length);

        var named = System.Text.Encoding.ASCII.GetBytes(type);
        var crc = new Crc32();
        crc.Append(named);
        crc.Append(body);
        png.Write(named);
        png.Write(body);
        Span<byte> check = stackalloc byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(check, crc.GetCurrentHashAsUInt32());
        png.Write(check);
    }
}
