using System.Buffers.Binary;
using System.Collections.Immutable;

namespace ObdaRix.Domain;

/// <summary>
/// The timing and sync table of each video and audio track an MP4 holds.
/// </summary>
public sealed class Mp4SampleTable
{
    /// <summary>
    /// The whole movie box is read into memory, so its size is capped here before allocating.
    /// </summary>
    private const long LargestMovieBox = 67108864;
    /// <summary>
    /// Caps every table's entry count, so a corrupt count cannot make an array of billions of
    /// entries.
    /// </summary>
    private const long MostSamples = 10000000;

    private Mp4SampleTable(ImmutableArray<Mp4Track> tracks, long fileSize)
        => (Tracks, FileSize) = (tracks, fileSize);

    /// <summary>Every video and audio track the file holds.</summary>
    public ImmutableArray<Mp4Track> Tracks { get; }

    /// <summary>The file's length, to check an offset is still inside it.</summary>
    public long FileSize { get; }

    /// <summary>
    /// Reads a plain (not fragmented) MP4's sample tables.
    ///
    /// Only the tables in the file's first movie box are read.
    /// </summary>
    public static Mp4SampleTable Read(Stream file)
    {
        long length = file.Length;
        Span<byte> header = stackalloc byte[16];
        long start = 0;

        // The top-level boxes are walked until the movie box.
        while (start + 8 <= length)
        {
            file.Position = start;
            file.ReadExactly(header[..8]);
            // A 32-bit size of 1 means a 64-bit size follows the type; 0 means the box runs to the
            // end of the file.
            long size = BinaryPrimitives.ReadUInt32BigEndian(header);
            uint type = BinaryPrimitives.ReadUInt32BigEndian(header[4..]);
            int skipped = 8;

            if (size == 1)
            {
                file.ReadExactly(header[8..]);
                size = (long)BinaryPrimitives.ReadUInt64BigEndian(header[8..]);
                skipped = 16;
            }
            else if (size == 0)
            {
                // A size of 0 makes this the last box: it reaches the end of the file.
                size = length - start;
            }

            // Rejects a size smaller than its own header, which would otherwise loop forever or
            // step backwards, and one past the file's end.
            if (size < skipped || size > length - start)
                throw new FormatException("An MP4 box runs past the end of the file.");

            if (type == Box.Movie)
            {
                // The movie box's content, without its 8- or 16-byte header, is what is buffered.
                if (size - skipped > LargestMovieBox)
                    throw new FormatException("The MP4's movie box is too large.");

                byte[] movie = new byte[size - skipped];
                file.ReadExactly(movie);
                // Tracks other than video and sound come back as null and are dropped here, so the
                // result can be empty.
                Mp4Track[] tracks = [.. Children(movie, 0, movie.Length, Box.Track).Select(trak => Track(movie, trak)).OfType<Mp4Track>()];
                return new Mp4SampleTable(tracks.ToImmutableArray(), length);
            }

            // Boxes before the movie box (such as media data) are skipped, not read.
            start += size;
        }

        throw new FormatException("The MP4 has no movie box.");
    }

    /// <summary>One track, or <c>null</c> for a kind the cutter does not rebuild.</summary>
    private static Mp4Track? Track(byte[] data, Range trak)
    {
        Range media = Child(data, trak, Box.Media) ?? throw new FormatException("A track has no media box.");
        Range handler = Child(data, media, Box.Handler) ?? throw new FormatException("A track has no handler.");

        // The sample entry's coding (`avc1`, `Opus`, …) names the stream, not
        // the track kind: the handler does.
        uint kind = Read32(data, handler.Start.Value + 8, handler.End.Value);
        if (kind != Box.Video && kind != Box.Sound)
            return null;

        Range head = Child(data, media, Box.MediaHeader) ?? throw new FormatException("A track has no media header.");
        byte version = data[Within(head.Start.Value, 1, head.End.Value)];
        // Version 1 media headers carry 64-bit creation and modification times, moving the
        // timescale from offset 12 to 20.
        uint timescale = Read32(data, head.Start.Value + (version == 1 ? 20 : 12), head.End.Value);
        if (timescale == 0)
            throw new FormatException("A track has no timescale.");

        Range table = Child(data, Child(data, media, Box.MediaInformation)
            ?? throw new FormatException("A track has no media information."), Box.SampleTable)
            ?? throw new FormatException("A track has no sample table.");

        long[] sizes = Sizes(data, table);
        long[] times = DecodeTimes(data, Child(data, table, Box.TimeToSample)
            ?? throw new FormatException("A track has no time-to-sample table."), sizes.Length);
        AddCompositionOffsets(data, Child(data, table, Box.CompositionOffset), times);
        bool[]? sync = SyncSamples(data, Child(data, table, Box.SyncSample), sizes.Length);

        ImmutableArray<Mp4Sample>.Builder samples = ImmutableArray.CreateBuilder<Mp4Sample>(sizes.Length);
        for (int index = 0; index < sizes.Length; index++)
        {
            samples.Add(new Mp4Sample(
                TimeSpan.FromTicks((long)((Int128)times[index] * TimeSpan.TicksPerSecond / timescale)),
                sizes[index],
                sync is null || sync[index]));
        }

        return new Mp4Track((kind == Box.Video), samples.MoveToImmutable());
    }

    /// <summary>The size of every sample, from the sample-size tables.</summary>
    private static long[] Sizes(byte[] data, Range table)
    {
        if (Child(data, table, Box.SampleSize) is Range full)
        {
            int at = full.Start.Value;
            // A nonzero fixed size means every sample has it and no per-sample list follows, so
            // the count check expects 0-byte entries.
            uint fixedSize = Read32(data, at + 4, full.End.Value);
            int count = Count(data, at + 8, full.End.Value, fixedSize == 0 ? 4 : 0);

            long[] sizes = new long[count];
            for (int index = 0; index < count; index++)
                sizes[index] = fixedSize != 0 ? fixedSize : Read32(data, at + 12 + index * 4, full.End.Value);
            return sizes;
        }

        if (Child(data, table, Box.CompactSampleSize) is Range compact)
        {
            int at = compact.Start.Value;
            byte fieldSize = data[Within(at + 7, 1, compact.End.Value)];
            if (fieldSize is not (4 or 8 or 16))
                throw new FormatException("A compact sample size table has an unknown field size.");

            int count = Count(data, at + 8, compact.End.Value, 0);
            // Checks that all the packed fields fit the box before reading: 5 four-bit fields need
            // (5*4+7)/8 = 3 bytes.
            Within(at + 12,
                (int)Math.Min(int.MaxValue, ((long)count * fieldSize + 7) / 8), compact.End.Value);

            long[] sizes = new long[count];
            for (int index = 0; index < count; index++)
            {
                // For 4-bit fields two samples share a byte: samples 0 and 1 both read byte at+12,
                // high then low nibble.
                int field = at + 12 + index * fieldSize / 8;
                sizes[index] = fieldSize switch
                {
                    8 => data[field],
                    16 => BinaryPrimitives.ReadUInt16BigEndian(data.AsSpan(field)),
                    _ => index % 2 == 0 ? data[field] >> 4 : data[field] & 0xF,
                };
            }

            return sizes;
        }

        throw new FormatException("A track has no sample size table.");
    }

    /// <summary>
    /// The decode time of every sample in the track's timescale, from the
    /// run-length time-to-sample table.
    /// </summary>
    private static long[] DecodeTimes(byte[] data, Range stts, int count)
    {
        long[] times = new long[count];
        int entries = Count(data, stts.Start.Value + 4, stts.End.Value, 8);
        int at = 0;
        long decodeTime = 0;

        // Entries past the sample count are ignored, and a run may end mid-way when the sizes
        // table has fewer samples.
        for (int entry = 0; entry < entries && at < count; entry++)
        {
            uint runs = Read32(data, stts.Start.Value + 8 + entry * 8, stts.End.Value);
            uint length = Read32(data, stts.Start.Value + 12 + entry * 8, stts.End.Value);
            for (long repeat = 0; repeat < runs && at < count; repeat++, at++)
            {
                times[at] = decodeTime;
                decodeTime += length;
            }
        }

        // Every sample needs a decode time, so a table that runs short is rejected rather than
        // leaving zeros.
        if (at < count)
            throw new FormatException("The time-to-sample table covers fewer samples than the track has.");

        return times;
    }

    /// <summary>Moves decode times on to presentation times, where the file has composition offsets.</summary>
    private static void AddCompositionOffsets(byte[] data, Range? ctts, long[] times)
    {
        if (ctts is not Range table) return;

        int entries = Count(data, table.Start.Value + 4, table.End.Value, 8);
        int at = 0;
        for (int entry = 0; entry < entries && at < times.Length; entry++)
        {
            uint runs = Read32(data, table.Start.Value + 8 + entry * 8, table.End.Value);
            // The offset is read as signed, so version 1 tables with negative offsets move times
            // earlier.
            int offset = (int)Read32(data, table.Start.Value + 12 + entry * 8, table.End.Value);
            // Samples beyond the table keep their decode times unchanged.
            for (long repeat = 0; repeat < runs && at < times.Length; repeat++, at++)
                times[at] += offset;
        }
    }

    /// <summary>
    /// Which samples are sync ones: where the recording carries a sync-sample
    /// table it is exact; where it carries none, every sample is.
    /// </summary>
    private static bool[]? SyncSamples(byte[] data, Range? stss, int count)
    {
        if (stss is not Range table) return null;

        bool[] sync = new bool[count];
        int entries = Count(data, table.Start.Value + 4, table.End.Value, 4);
        for (int entry = 0; entry < entries; entry++)
        {
            uint number = Read32(data, table.Start.Value + 8 + entry * 4, table.End.Value);
            // Sample numbers are 1-based; 0 and numbers past the track's samples are skipped
            // rather than rejected.
            if (number is >= 1 and <= int.MaxValue && number <= count)
                sync[number - 1] = true;
        }

        return sync;
    }

    /// <summary>A table's entry count, checked against its length so a lying one is rejected.</summary>
    private static int Count(byte[] data, int at, int end, int entrySize)
    {
        uint count = Read32(data, at, end);
        // The entry bytes must fit between the count field and the box's end; the long cast stops
        // the product overflowing.
        if (count > MostSamples || count * entrySize > end - (at + 4))
            throw new FormatException("A sample table is shorter than its entry count.");
        return (int)count;
    }

    /// <summary>The first child of <paramref name="type"/> in <paramref name="parent"/>.</summary>
    private static Range? Child(byte[] data, Range parent, uint type)
        => Children(data, parent.Start.Value, parent.End.Value, type).Cast<Range?>().FirstOrDefault();

    /// <summary>The children of a box with <paramref name="type"/>, in order.</summary>
    private static IEnumerable<Range> Children(byte[] data, int start, int end, uint type)
    {
        for (int at = start; at + 8 <= end;)
        {
            long size = Read32(data, at, end);
            int headerSize = 8;

            if (size == 1)
            {
                size = (long)BinaryPrimitives.ReadUInt64BigEndian(data.AsSpan(Within(at + 8, 8, end)));
                headerSize = 16;
            }
            else if (size == 0)
            {
                // A size of 0 makes the box run to its parent's end.
                size = end - at;
            }

            // A child may not run past its parent, which also guarantees the loop advances by at
            // least a header each step.
            if (size < headerSize || size > end - at)
                throw new FormatException("An MP4 box runs past its parent.");

            if (Read32(data, at + 4, end) == type)
                yield return new Range(at + headerSize, at + (int)size);

            at += (int)size;
        }
    }

    /// <summary>A big-endian value at an offset, checked against the box's end.</summary>
    private static uint Read32(byte[] data, int at, int end)
        => BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(Within(at, 4, end), 4));

    /// <summary>An offset checked so <paramref name="length"/> bytes from it still lie inside the box.</summary>
    private static int Within(int at, int length, int end)
        => at < 0 || length < 0 || at > end - length
            ? throw new FormatException("An MP4 box is shorter than its fields.")
            : at;

    /// <summary>The codes this reader looks for, as the values they are.</summary>
    private static class Box
    {
        private static uint Code(string name)
            => (uint)name[0] << 24 | (uint)name[1] << 16 | (uint)name[2] << 8 | name[3];

        public static readonly uint Movie = Code("moov");
        public static readonly uint Track = Code("trak");
        public static readonly uint Media = Code("mdia");
        public static readonly uint MediaHeader = Code("mdhd");
        public static readonly uint Handler = Code("hdlr");
        public static readonly uint MediaInformation = Code("minf");
        public static readonly uint SampleTable = Code("stbl");
        public static readonly uint TimeToSample = Code("stts");
        public static readonly uint CompositionOffset = Code("ctts");
        public static readonly uint SyncSample = Code("stss");
        public static readonly uint SampleSize = Code("stsz");
        public static readonly uint CompactSampleSize = Code("stz2");
        public static readonly uint Video = Code("vide");
        public static readonly uint Sound = Code("soun");
    }
}
