using ObdaRix.Domain;
using ObdaRix.Infrastructure.Recording;

namespace ObdaRix.Tests.Infrastructure;

public sealed class RecordingTests
{
    [Fact]
    public void GifHoldsTheFramesAndDelaysGiven()
    {
        var stream = new MemoryStream();
        var gif = new GifEncoder(stream, 3, 2);
        Assert.False(gif.HasFrames);

        gif.Add(Solid(3, 2, 255, 0, 0), 7);
        // Lengthen adds to the last frame's delay: 7 + 6 gives 13.
        gif.Lengthen(6);
        gif.Add(Solid(3, 2, 0, 0, 255), 7);
        gif.Finish();

        var read = Gif.Read(stream.ToArray());
        Assert.Equal((3, 2), (read.Width, read.Height));
        Assert.Equal([13, 7], read.Frames.Select(frame => frame.Delay));
        // 255 comes back as 248 because both sides are compared on the top five bits only.
        Assert.Equal((248, 0, 0), read.Frames[0].Colours.Distinct().Single());
        Assert.Equal((0, 0, 248), read.Frames[1].Colours.Distinct().Single());
    }

    [Theory]
    [InlineData(40, 30, 200)]
    // Noise over 256 colours fills the 4096 codes several times, so the table is cleared mid-frame.
    [InlineData(120, 100, 256)]
    public void GifFrameDecodesToThePixelsGiven(int width, int height, int colours)
    {
        // A fixed seed gives the same noise on every run.
        var random = new Random(7);
        var wanted = Enumerable.Range(0, width * height).Select(_ => random.Next(colours)).ToArray();
        // Colours on the five-bit grid come back exact.
        (int, int, int) Colour(int index) => (index % 8 * 32, index / 8 % 8 * 32, index / 64 * 64);
        // Pixels are laid out as BGRA, with the alpha byte left at 0.
        var pixels = new byte[width * height * 4];
        for (int pixel = 0; pixel < wanted.Length; pixel++)
        {
            var (red, green, blue) = Colour(wanted[pixel]);
            (pixels[pixel * 4], pixels[pixel * 4 + 1], pixels[pixel * 4 + 2]) = ((byte)blue, (byte)green, (byte)red);
        }

        var stream = new MemoryStream();
        var gif = new GifEncoder(stream, width, height);
        gif.Add(pixels, 10);
        gif.Finish();

        Assert.Equal(wanted.Select(Colour), Gif.Read(stream.ToArray()).Frames.Single().Colours);
    }

    [Fact]
    public void SoundFromTwoSourcesIsMixedOnOneTimeline()
    {
        // Frames here hold two samples each, so Take(3) returns 6 samples.
        var mix = new SoundMix(2);
        mix.Add(0, [1000, 1000, 30000, 30000], at: 0);
        mix.Add(1, [10000, 10000, 500, 500], at: 1);
        // Within 10 ms of where source 0 left off: it follows on at frame 2, not 3.
        mix.Add(0, [7, 7], at: 3);

        // Frame 1 sums 30000 and 10000 and is clipped to 32767. Frame 2 is 500 plus 7.
        Assert.Equal([1000, 1000, 32767, 32767, 507, 507], mix.Take(3));

        // A packet stamped far from where its source left off goes where its stamp says; what no
        // source gave is silence.
        mix.Add(1, [9, 9, 9, 9], at: 1000);
        // Frames 3 to 1001 remain, which is 999 frames or 1998 samples. The packet at frame 1000
        // lands at sample 1994.
        short[] later = mix.Take(1002);
        Assert.Equal(1998, later.Length);
        Assert.All(later[..1994], sample => Assert.Equal(0, sample));
        Assert.Equal([9, 9, 9, 9], later[1994..]);
        // What comes too late for the part already taken is dropped.
        mix.Add(0, [5, 5, 5, 5], at: 1001);
        // Frame 1001 was already taken, so only the packet's second frame, 1002, survives.
        Assert.Equal([5, 5], mix.Take(1003));
        // Converting a frame to a time and back returns the same frame.
        Assert.Equal(480, SoundMix.FrameAt(SoundMix.TimeOf(480)));
    }

    [Theory]
    // 1000x500 into 1280x720: scale 1.28, 1280x640 at top 40.
    [InlineData(1000, 500, 1280, 720, 0, 40, 1280, 680)]
    // Narrow: pillarboxed, the odd pixel left on the right.
    [InlineData(500, 1000, 1280, 720, 460, 0, 820, 720)]
    // Within two pixels both ways: the whole output, no thin border.
    [InlineData(1918, 1080, 1920, 1080, 0, 0, 1920, 1080)]
    public void AreaIsFittedIntoTheVideoWithoutStretching(int width, int height, int outputWidth, int outputHeight,
        int left, int top, int right, int bottom)
    {
        var fitted = AreaConverter.Fitted(new PixelSize(width, height), new PixelSize(outputWidth, outputHeight));

        Assert.Equal(new AreaConverter.Rect(left, top, right, bottom), fitted);
    }

    [Fact]
    public void AreaIsTrimmedToWhatTheSurfaceHolds()
    {
        // A Rect is left, top, right and bottom. 100 + 1400 is cut to 1280, 50 + 900 is cut to
        // 720, and negative corners go to 0.
        Assert.Equal(new AreaConverter.Rect(100, 50, 1280, 720),
            AreaConverter.Trimmed(new PixelSize(1280, 720), new DesktopRect(100, 50, 1400, 900)));
        Assert.Equal(new AreaConverter.Rect(0, 0, 600, 400),
            AreaConverter.Trimmed(new PixelSize(1280, 720), new DesktopRect(-20, -10, 620, 410)));
    }

    private static byte[] Solid(int width, int height, byte red, byte green, byte blue) =>
        [.. Enumerable.Range(0, width * height).SelectMany(_ => new byte[] { blue, green, red, 255 })];

    /// <summary>Just enough of a GIF reader: the screen size, and each frame's delay and decoded colours.</summary>
    private static class Gif
    {
        public static (int Width, int Height, List<(int Delay, (int, int, int)[] Colours)> Frames) Read(byte[] gif)
        {
            Assert.Equal("GIF89a"u8.ToArray(), gif[..6]);
            int width = gif[6] | gif[7] << 8, height = gif[8] | gif[9] << 8;
            var frames = new List<(int, (int, int, int)[])>();
            // The 6-byte signature and the 7-byte screen descriptor come first, and no global
            // colour table follows.
            int at = 13, delay = 0;
            // 0x3B is the trailer, 0x21 starts an extension, and 0xF9 marks the graphic control
            // block.
            while (gif[at] != 0x3B)
            {
                if (gif[at] == 0x21)
                {
                    // The delay is little-endian, in hundredths of a second.
                    if (gif[at + 1] == 0xF9) delay = gif[at + 4] | gif[at + 5] << 8;
                    at = SkipBlocks(gif, at + 2);
                    continue;
                }

                Assert.Equal(0x2C, gif[at]);
                int w = gif[at + 5] | gif[at + 6] << 8, h = gif[at + 7] | gif[at + 8] << 8;
                // 0x87 means a local colour table of 2^(7+1) = 256 entries, which is 768 bytes.
                Assert.Equal(0x87, gif[at + 9]);
                byte[] palette = gif[(at + 10)..(at + 10 + 768)];
                at += 10 + 768;
                int minimum = gif[at++];
                var data = new List<byte>();
                // Image data comes as length-prefixed sub-blocks that end at a zero length.
                for (; gif[at] != 0; at += gif[at] + 1) data.AddRange(gif[(at + 1)..(at + 1 + gif[at])]);
                at++;
                var indices = Lzw(data.ToArray(), minimum);
                Assert.Equal(w * h, indices.Count);
                // The mask keeps five bits per channel, to match the encoder's precision.
                frames.Add((delay, [.. indices.Select(index => (palette[index * 3] & 0xF8, palette[index * 3 + 1] & 0xF8, palette[index * 3 + 2] & 0xF8))]));
            }

            return (width, height, frames);
        }

        private static int SkipBlocks(byte[] gif, int at)
        {
            while (gif[at] != 0) at += gif[at] + 1;
            return at + 1;
        }

        private static List<int> Lzw(byte[] data, int minimum)
        {
            // The clear code is 2^minimum and the end code follows it. Codes start one bit wider
            // than the minimum.
            int clear = 1 << minimum, end = clear + 1, width = minimum + 1, position = 0;
            var table = new List<List<int>>();
            void Reset()
            {
                table = [.. Enumerable.Range(0, clear + 2).Select(code => new List<int> { code })];
                width = minimum + 1;
            }

            Reset();
            var output = new List<int>();
            List<int>? previous = null;
            while (true)
            {
                int code = 0;
                for (int bit = 0; bit < width; bit++, position++)
                    code |= (data[position / 8] >> position % 8 & 1) << bit;
                if (code == end) return output;
                if (code == clear)
                {
                    Reset();
                    previous = null;
                    continue;
                }

                // A code that is not yet in the table can only be the previous entry plus its own
                // first value.
                List<int> entry = code < table.Count ? table[code] : [.. previous!, previous![0]];
                output.AddRange(entry);
                // GIF codes stop at 12 bits, so the table never grows past 4096.
                if (previous is not null && table.Count < 4096) table.Add([.. previous, entry[0]]);
                // The width grows once the table fills every code the current width can name.
                if (table.Count == 1 << width && width < 12) width++;
                previous = entry;
            }
        }
    }
}
