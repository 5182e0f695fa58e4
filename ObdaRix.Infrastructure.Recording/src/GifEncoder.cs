namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Writes an animated GIF frame by frame: each frame gets a palette of its own (the 256
/// colours it uses most) and is LZW-packed. A frame is held until the next one or the end
/// comes, so <see cref="Lengthen"/> can still add to its delay.
/// </summary>
/// <param name="stream">Where the GIF goes.</param>
/// <param name="width">The picture's width; every frame is this size.</param>
/// <param name="height">The picture's height.</param>
internal sealed class GifEncoder(Stream stream, int width, int height)
{
    /// <summary>Red, green and blue to five bits each: the colours a palette is picked from.</summary>
    private const int Bins = 1 << 15;

    private (byte[] Indices, byte[] Palette, int Delay)? held;
    private bool started;

    public bool HasFrames => started || held is not null;

    /// <summary>Adds a picture of 32-bit pixels (blue, green, red, unused) shown for <paramref name="delay"/> hundredths of a second.</summary>
    public void Add(byte[] pixels, int delay)
    {
        WriteHeld();
        var (indices, palette) = Quantize(pixels);
        held = (indices, palette, delay);
    }

    /// <summary>Shows the last picture added for <paramref name="delay"/> hundredths of a second more.</summary>
    public void Lengthen(int delay)
    {
        if (held is { } frame) held = frame with { Delay = frame.Delay + delay };
    }

    /// <summary>Writes the last picture and the GIF's end.</summary>
    public void Finish()
    {
        WriteHeld();
        stream.WriteByte(0x3B);
        stream.Flush();
    }

    private void WriteHeld()
    {
        if (held is not { } frame) return;
        if (!started)
        {
            // GIF89a, the picture's size, no global palette, then the Netscape block that loops
            // the animation forever.
            stream.Write("GIF89a"u8);
            WriteShort(width);
            WriteShort(height);
            stream.Write([0x70, 0, 0]);
            stream.Write([0x21, 0xFF, 11, .. "NETSCAPE2.0"u8, 3, 1, 0, 0, 0]);
            started = true;
        }

        // Graphic control: the frame is left in place for the next one, held for its delay; no
        // colour is transparent.
        int delay = Math.Clamp(frame.Delay, 0, ushort.MaxValue);
        stream.Write([0x21, 0xF9, 4, 0x04, (byte)delay, (byte)(delay >> 8), 0, 0]);
        // The image covers the whole picture and carries a local palette of 256 colours.
        stream.WriteByte(0x2C);
        WriteShort(0);
        WriteShort(0);
        WriteShort(width);
        WriteShort(height);
        stream.WriteByte(0x87);
        stream.Write(frame.Palette);
        stream.WriteByte(8);
        Lzw.Write(stream, frame.Indices);
        held = null;
    }

    private void WriteShort(int value)
    {
        stream.WriteByte((byte)value);
        stream.WriteByte((byte)(value >> 8));
    }

    /// <summary>
    /// The 256 most used of the picture's colours (each the average of what falls in its
    /// five-bit bin), and every pixel as the nearest of them.
    /// </summary>
    private (byte[] Indices, byte[] Palette) Quantize(byte[] pixels)
    {
        int count = width * height;
        var uses = new int[Bins];
        var sums = new long[Bins * 3];
        for (int pixel = 0; pixel < count; pixel++)
        {
            int at = pixel * 4;
            int bin = Bin(pixels[at + 2], pixels[at + 1], pixels[at]);
            uses[bin]++;
            sums[bin * 3] += pixels[at + 2];
            sums[bin * 3 + 1] += pixels[at + 1];
            sums[bin * 3 + 2] += pixels[at];
        }

        int[] chosen = [.. Enumerable.Range(0, Bins).Where(bin => uses[bin] > 0)
            .OrderByDescending(bin => uses[bin]).Take(256)];
        var palette = new byte[256 * 3];
        for (int entry = 0; entry < chosen.Length; entry++)
            for (int channel = 0; channel < 3; channel++)
                palette[entry * 3 + channel] = (byte)(sums[chosen[entry] * 3 + channel] / uses[chosen[entry]]);

        // Each bin in use maps to its own entry when it has one, else to the nearest entry.
        var map = new int[Bins];
        Array.Fill(map, -1);
        for (int entry = 0; entry < chosen.Length; entry++) map[chosen[entry]] = entry;
        var indices = new byte[count];
        for (int pixel = 0; pixel < count; pixel++)
        {
            int at = pixel * 4;
            int bin = Bin(pixels[at + 2], pixels[at + 1], pixels[at]);
            if (map[bin] < 0) map[bin] = Nearest(palette, chosen.Length, pixels[at + 2], pixels[at + 1], pixels[at]);
            indices[pixel] = (byte)map[bin];
        }

        return (indices, palette);
    }

    private static int Bin(byte red, byte green, byte blue) => (red >> 3) << 10 | (green >> 3) << 5 | blue >> 3;

    private static int Nearest(byte[] palette, int entries, int red, int green, int blue)
    {
        int best = 0, bestDistance = int.MaxValue;
        for (int entry = 0; entry < entries; entry++)
        {
            int r = palette[entry * 3] - red, g = palette[entry * 3 + 1] - green, b = palette[entry * 3 + 2] - blue;
            int distance = r * r + g * g + b * b;
            if (distance < bestDistance) (best, bestDistance) = (entry, distance);
        }

        return best;
    }

    /// <summary>GIF's variable-length LZW over 8-bit indices, in data sub-blocks.</summary>
    private static class Lzw
    {
        private const int ClearCode = 256, EndCode = 257, FirstFree = 258, MaxCodes = 4096;
        /// <summary>A prime above the 4096 codes, for the open-addressed string table.</summary>
        private const int TableSize = 5003;

        public static void Write(Stream stream, byte[] indices)
        {
            var output = new Bits(stream);
            var keys = new int[TableSize];
            var codes = new int[TableSize];
            Array.Fill(keys, -1);
            int next = FirstFree;
            output.Write(ClearCode, next);
            int prefix = indices[0];
            for (int at = 1; at < indices.Length; at++)
            {
                int symbol = indices[at];
                int key = symbol << 12 | prefix;
                int slot = (symbol << 4 ^ prefix) % TableSize;
                while (keys[slot] != -1 && keys[slot] != key) slot = slot == 0 ? TableSize - 1 : slot - 1;
                if (keys[slot] == key)
                {
                    prefix = codes[slot];
                    continue;
                }

                output.Write(prefix, next);
                prefix = symbol;
                if (next < MaxCodes)
                {
                    keys[slot] = key;
                    codes[slot] = next++;
                }
                else
                {
                    // A full table starts over, announced with a clear code at the full width.
                    Array.Fill(keys, -1);
                    next = FirstFree;
                    output.Clear();
                }
            }

            output.Write(prefix, next);
            output.Write(EndCode, next);
            output.Flush();
        }

        /// <summary>Codes packed least significant bit first, widening as the table grows.</summary>
        private sealed class Bits(Stream stream)
        {
            private readonly byte[] block = new byte[256];
            private int width = 9, filled, count;
            private long pending;
            private bool clearing;

            /// <summary>Writes a code; <paramref name="next"/> is the table's next free code before this one adds to it.</summary>
            public void Write(int code, int next)
            {
                pending |= (long)code << count;
                count += width;
                while (count >= 8)
                {
                    Put((byte)pending);
                    pending >>= 8;
                    count -= 8;
                }

                if (clearing)
                {
                    width = 9;
                    clearing = false;
                }
                else if (next > (1 << width) - 1 && width < 12)
                {
                    width++;
                }
            }

            public void Clear()
            {
                clearing = true;
                Write(ClearCode, FirstFree);
            }

            public void Flush()
            {
                if (count > 0) Put((byte)pending);
                if (filled > 0) WriteBlock();
                stream.WriteByte(0);
            }

            private void Put(byte value)
            {
                block[1 + filled++] = value;
                if (filled == 255) WriteBlock();
            }

            private void WriteBlock()
            {
                block[0] = (byte)filled;
                stream.Write(block, 0, filled + 1);
                filled = 0;
            }
        }
    }
}
