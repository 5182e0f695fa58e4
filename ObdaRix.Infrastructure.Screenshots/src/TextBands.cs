using static System.Math;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>Horizontal bands of a monitor's picture, each cut along a line no text reaches.</summary>
internal readonly record struct Band(int Top, int Height);

internal static class TextBands
{
    // The contrast a row's pixels may spread between their darkest and lightest and still count as margin. Antialiasing moves the shade of text no more than this far, and nothing else moves a row so little.
    private const int InkContrast = 16;

    /// <summary>The monitor's picture, cut into at most <paramref name="count"/> bands.</summary>
    /// <param name="count">How many bands the readers can cover.</param>
    /// <param name="grey">The monitor's picture.</param>
    /// <param name="width">The picture's width.</param>
    internal static List<Band> Split(byte[] grey, int width, int height, int count)
    {
        // Each band aims at an equal share of rows; 1080 rows over 4 bands gives cuts near rows
        // 270, 540 and 810.
        var nominal = height / Math.Max(count, 1);
        var bands = new List<Band>();
        var top = 0;
        // A cut that finds no blank row, or none below the last one, is skipped, so the list can
        // hold fewer bands than asked for.
        for (var cut = 1; cut < count && nominal > 0; cut++)
            if (Cut(grey, width, height, cut * nominal, nominal / 2) is { } boundary && boundary > top)
            {
                bands.Add(new(top, boundary - top));
                top = boundary;
            }

        // The last band always runs to the bottom, so the bands cover every row once with no
        // overlap.
        bands.Add(new(top, height - top));
        return bands;
    }

    /// <summary>The blank row nearest <paramref name="ideal"/>, widened to a whole blank gap, or nothing where no line of space runs across the monitor within <paramref name="reach"/> rows of it.</summary>
    private static int? Cut(byte[] grey, int width, int height, int ideal, int reach)
    {
        // Rows are tried outward from the ideal one, one step at a time above and below, so the
        // nearest blank row wins.
        for (var offset = 0; offset <= reach; offset++)
            foreach (var row in stackalloc[] { ideal - offset, ideal + offset })
            {
                if (row <= 0 || row >= height || !Blank(grey, width, row)) continue;

                var top = row;
                var bottom = row;
                while (top > 1 && Blank(grey, width, top - 1)) top--;
                while (bottom < height - 1 && Blank(grey, width, bottom + 1)) bottom++;
                // The middle of the blank gap: a gap over rows 10 to 13 is cut at row 12, as far
                // from text on both sides as it can be.
                return (top + bottom + 1) / 2;
            }

        return null;
    }

    /// <summary>A row with nothing in it to read: no writing, no icon edge, no window border.</summary>
    private static bool Blank(byte[] grey, int width, int row)
    {
        var pixels = grey.AsSpan(row * width, width);
        // A row counts as blank when each pixel is within 16 shades of its first pixel; that bound
        // is clamped to 0 and 255.
        return pixels.IndexOfAnyExceptInRange((byte)Max(pixels[0] - InkContrast, 0), (byte)Min(pixels[0] + InkContrast, 255)) < 0;
    }
}
