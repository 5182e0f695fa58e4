/*
 * Walks the GIF's ticks across the range and writes, for each tick, the picture that is showing at
 * that moment. A FrameReader is advanced until its next picture lies past the tick. When a tick
 * picks the same picture, matched by timestamp, as the tick before, the last GIF frame is
 * lengthened instead of a new one being added. FrameReader selects only the first video stream,
 * asks Media Foundation for RGB32 at the planned GIF size, and seeks to the range's start before
 * reading.
 */
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Renders a part of a recording as an animated GIF, taking the picture that is
/// showing at each of the GIF's ticks. A picture that lasts several ticks becomes
/// one longer frame.
/// </summary>
internal sealed class GifWriter(Stream stream)
{
    public void Write(string source, ClipRange range, IProgress<double>? progress, CancellationToken cancellation)
    {
        MediaFoundation.Start();

        using var attributes = MediaFoundation.Attributes();
        attributes.Value.SetUINT32(MediaFoundation.AdvancedVideoProcessing, 1);
        using var reader = MediaFoundation.SourceReader(source, attributes.Value);
        var frames = new FrameReader(reader.Value, range);
        var gif = new GifEncoder(stream, frames.Size.Width, frames.Size.Height);

        var total = GifPlan.Ticks(range.Length);
        (long Time, byte[] Pixels)? held = null, ahead = frames.Next(null);
        long? added = null;
        for (var tick = 0; tick < total; tick++)
        {
            cancellation.ThrowIfCancellationRequested();

            var wanted = (range.Start + GifPlan.TickTime(tick)).Ticks;
            // For example, with pictures at times 0 and 400,000 and a wanted time of 330,000, the
            // picture at 0 becomes held and the one at 400,000 stays ahead.
            while (ahead is { } next && next.Time <= wanted)
            {
                held = next;
                ahead = frames.Next(next.Pixels);
            }
            // Before any picture is due, the first picture ahead stands in, so the GIF doesn't
            // begin blank.
            var frame = held ?? ahead;
            // held stays set once it is assigned, so this only stops the loop when not a single
            // picture was read in the range; the check after the loop then throws.
            if (frame is null) break;

            var delay = GifPlan.Delay(tick, tick + 1);
            // A picture that lasts several ticks passes this test on each later tick and adds that
            // tick's delay to the frame already written.
            if (frame.Value.Time == added) gif.Lengthen(delay);
            else
            {
                gif.Add(frame.Value.Pixels, delay);
                added = frame.Value.Time;
            }
            progress?.Report((tick + 1d) / total);
        }

        if (!gif.HasFrames) throw new InvalidOperationException("The recording has no picture in that range.");
        gif.Finish();
    }

    /// <summary>
    /// Reads the recording's pictures one at a time, converted to RGB at the GIF's size.
    /// </summary>
    sealed class FrameReader
    {
        const uint AllStreams = 0xFFFFFFFE;
        const uint FirstVideoStream = 0xFFFFFFFC;
        const uint EndOfStream = 2;
        const ushort VariantInt64 = 20;

        readonly IMFSourceReader reader;
        readonly long end;
        readonly byte[][] buffers;

        public FrameReader(IMFSourceReader reader, ClipRange range)
        {
            this.reader = reader;
            end = range.End.Ticks;

            // All streams are deselected first, so ReadSample only returns samples from the first
            // video stream.
            reader.SetStreamSelection(AllStreams, 0);
            reader.SetStreamSelection(FirstVideoStream, 1);

            // The GIF's size follows from the file's own picture size.
            reader.GetCurrentMediaType(FirstVideoStream, out var mediaPointer);
            using (var media = ComObjects.Take<IMFMediaType>(mediaPointer))
            {
                media.Value.GetUINT64(MediaFoundation.FrameSize, out var packed);
                var (width, height) = MediaFoundation.Unpack(packed);
                Size = GifPlan.For(new PixelSize(width, height)).Output;
            }

            using (var wanted = MediaFoundation.MediaType(MediaFoundation.Video, MediaFoundation.Rgb32))
            {
                wanted.Value.SetUINT64(MediaFoundation.FrameSize, MediaFoundation.Pack((uint)Size.Width, (uint)Size.Height));
                // Asks for rows of exactly Width*4 bytes, the same row length that Copy uses for
                // each line.
                wanted.Value.SetUINT32(MediaFoundation.DefaultStride, (uint)(Size.Width * 4));
                reader.SetCurrentMediaType(FirstVideoStream, 0, wanted.Value);
            }

            // Two pixel buffers are used in turn, so the picture held back stays
            // intact while the next one is read.
            reader.SetCurrentPosition(Guid.Empty, new PropVariant(VariantInt64, range.Start.Ticks));
            // Each buffer holds 4 bytes per pixel; a 320 by 240 GIF gives 307,200 bytes per
            // buffer.
            buffers = [new byte[Size.Width * Size.Height * 4], new byte[Size.Width * Size.Height * 4]];
        }

        public PixelSize Size { get; }

        /// <summary>
        /// The next picture with when it happens, into whichever buffer `current`
        /// doesn't use. Null once the range's end passes.
        /// </summary>
        public (long Time, byte[] Pixels)? Next(byte[]? current)
        {
            while (true)
            {
                reader.ReadSample(FirstVideoStream, 0, out _, out var flags, out var time, out var sampleData);
                using var sample = ComObjects.Take<IMFSample>(sampleData);
                // The end-of-stream flag or a timestamp past the range's end ends reading. A read
                // that brings no sample is skipped and the loop reads again.
                if ((flags & EndOfStream) != 0 || time > end) return null;
                if (sample.Value is not { } raw) continue;

                // Takes the first buffer that isn't current; when current is null, that is the
                // first buffer.
                var pixels = buffers.First(buffer => buffer != current);
                Copy(raw, pixels);
                return (time, pixels);
            }
        }

        unsafe void Copy(IMFSample sample, byte[] pixels)
        {
            sample.ConvertToContiguousBuffer(out var buffer);
            using var media = ComObjects.Take<IMFMediaBuffer>(buffer);

            var row = Size.Width * 4;
            // A 2D buffer is copied row by row, stepping by its pitch, so any padding at the end
            // of each source row is left out.
            if (media.Value is IMF2DBuffer buffer2D)
            {
                buffer2D.Lock2D(out var top, out var pitch);
                for (var line = 0; line < Size.Height; line++)
                    new ReadOnlySpan<byte>((void*)(top + (nint)((long)line * pitch)), row).CopyTo(pixels.AsSpan(line * row, row));
                buffer2D.Unlock2D();
            }
            else
            {
                media.Value.Lock(out var data, out _, out var length);
                // The copy length is capped at the pixel array's length.
                new ReadOnlySpan<byte>((void*)data, (int)Math.Min(length, (uint)pixels.Length)).CopyTo(pixels);
                media.Value.Unlock();
            }
        }
    }
}
