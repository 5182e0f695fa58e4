using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Writes the part of a take the user kept: as an animated GIF, or cut out of the MP4 as it
/// is, without coding it again. A write that fails or is cancelled leaves no file behind.
/// </summary>
public sealed class RecordingExporter : IRecordingExporter
{
    public Task ExportGifAsync(string source, ClipRange range, string destination, IProgress<double>? progress,
        CancellationToken cancellation) => Task.Run(() => Written(destination, () =>
        {
            using var stream = new FileStream(destination, FileMode.Create, FileAccess.Write);
            new GifWriter(stream).Write(source, range, progress, cancellation);
        }), cancellation);

    public Task TrimAsync(string source, ClipRange range, string destination, CancellationToken cancellation)
        => Task.Run(() => Written(destination, () => Trim(source, range, destination, cancellation)), cancellation);

    private static void Written(string destination, Action write)
    {
        try
        {
            write();
        }
        catch
        {
            File.Delete(destination);
            throw;
        }
    }

    /// <summary>
    /// Copies every stream's samples from the key frame at or before the range's start to its
    /// end, their times moved so the file starts at that key frame.
    /// </summary>
    private static void Trim(string source, ClipRange range, string destination, CancellationToken cancellation)
    {
        const uint AnyStream = 0xFFFFFFFE;
        const uint FirstVideoStream = 0xFFFFFFFC;
        const uint EndOfStream = 2;
        const ushort VariantInt64 = 20;
        // MF_E_INVALIDSTREAMNUMBER: there are no more streams.
        const int NoSuchStream = unchecked((int)0xC00D36B3);

        MediaFoundation.Start();
        using var attributes = MediaFoundation.Attributes();
        using var reader = MediaFoundation.SourceReader(source, attributes.Value);
        using var writer = MediaFoundation.SinkWriter(destination, attributes.Value);

        // Each stream goes into the new file in the form it already has, so nothing is coded
        // again.
        var targets = new List<uint>();
        for (uint stream = 0; ; stream++)
        {
            nint type;
            try { reader.Value.GetCurrentMediaType(stream, out type); }
            catch (COMException exception) when (exception.HResult == NoSuchStream) { break; }
            using var media = ComObjects.Take<IMFMediaType>(type);
            writer.Value.AddStream(media.Value, out uint target);
            writer.Value.SetInputMediaType(target, media.Value, null);
            targets.Add(target);
        }

        reader.Value.SetStreamSelection(AnyStream, 1);
        reader.Value.SetCurrentPosition(Guid.Empty, new PropVariant(VariantInt64, range.Start.Ticks));
        writer.Value.BeginWriting();

        // The first picture after the seek is the key frame the cut starts at.
        long origin = -1;
        while (origin < 0)
        {
            reader.Value.ReadSample(FirstVideoStream, 0, out uint video, out uint flags, out long time, out nint raw);
            using var sample = ComObjects.Take<IMFSample>(raw);
            if ((flags & EndOfStream) != 0 || time > range.End.Ticks)
                throw new InvalidOperationException("The recording has no picture in that range.");
            if (sample.Value is not { } first) continue;
            origin = time;
            first.SetSampleTime(0);
            writer.Value.WriteSample(targets[(int)video], first);
        }

        var ended = new HashSet<uint>();
        while (ended.Count < targets.Count)
        {
            cancellation.ThrowIfCancellationRequested();
            reader.Value.ReadSample(AnyStream, 0, out uint stream, out uint flags, out long time, out nint raw);
            using var sample = ComObjects.Take<IMFSample>(raw);
            // The range's end is inclusive, as for a GIF; a stream past it is read no more.
            if ((flags & EndOfStream) != 0 || time > range.End.Ticks)
            {
                if (ended.Add(stream)) reader.Value.SetStreamSelection(stream, 0);
                continue;
            }

            // Sound from before the key frame has no place in the cut.
            if (sample.Value is not { } kept || time < origin) continue;
            kept.SetSampleTime(time - origin);
            writer.Value.WriteSample(targets[(int)stream], kept);
        }

        writer.Value.FinishFile();
    }
}
