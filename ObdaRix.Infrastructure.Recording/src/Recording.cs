using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Windows.Graphics;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// One take in hand. Opening takes the device and the file; Start begins the
/// capture, and Close finishes the file.
/// </summary>
internal sealed class RecordingSession
{
    private readonly string file;
    private readonly nint device, context, manager;
    private readonly RecordingWriter writer;
    private readonly ScreenVideo video;
    private readonly SoundCapture? sound;
    private readonly long start;
    private string? failure;

    /// <param name="ended">The screen went away mid-take: the reason in plain words.</param>
    private RecordingSession(RecordingRequest request, Action<string> ended, ILog log)
    {
        this.file = request.File;
        MediaFoundation.Start();
        (GraphicsCaptureItem item, DesktopRect? area) = request.Window is { } window
            ? (Direct3DDevices.WindowItem(window), null)
            : MonitorItem(request.Area);
        (device, context) = Direct3DDevices.CreateDevice();
        try
        {
            manager = MediaFoundation.DeviceManager(device);
            bool withSound = request.Microphone || request.ComputerSound;
            writer = new RecordingWriter(file, manager, request.Plan, withSound);
            start = QpcClock.Now;
            video = new ScreenVideo(device, context, manager, item, area, request.Plan,
                request.ShowsPointer, writer, start);
            video.Ended += (reason, failed) =>
            {
                if (failed) failure = reason;
                ended(reason);
            };
            if (withSound)
                sound = new SoundCapture(request.Microphone, request.MicrophoneId,
                    request.ComputerSound, writer, start, log);
        }
        catch
        {
            // Whatever was taken before the failure is let go here, since a half-built session is
            // never handed out and Close will not run.
            Release();
            throw;
        }
    }

    /// <summary>Takes the device, the file and the microphone, without starting the capture.</summary>
    public static RecordingSession Open(RecordingRequest request, Action<string> ended, ILog log)
        => new(request, ended, log);

    public void Start()
    {
        try
        {
            video.Start();
        }
        catch
        {
            // A capture that will not start leaves no session to close, so everything held is let
            // go before the exception goes on.
            Release();
            throw;
        }
    }

    public void Pause() => video.Pause(QpcClock.Now - start);

    public void Resume() => video.Resume(QpcClock.Now - start);

    /// <summary>
    /// Finished where the file is, and whatever of it came out: an interrupted
    /// take is a shorter file, not nothing.
    /// </summary>
    public RecordingResult Close()
    {
        // One moment for every part of the close, so video, pause state, length and sound all end
        // on the same tick.
        long now = QpcClock.Now - start;
        // The last frame goes in first, while the writer still knows the time
        // of the pause it was held in: from then on the two agree on what is
        // missing, or the sound would drift by however long the take sat paused.
        video.Stop(now);
        // Resuming here closes an open pause at the end moment, so the length below and the
        // sound's cut-off count the pause as skipped time.
        writer.Resume(now);
        // The length is the end moment with the pauses taken out; when that moment itself sits in
        // a pause, it falls back to the raw time.
        TimeSpan length = TimeSpan.FromTicks(writer.InFile(now) ?? now);
        // Sound stops after the writer leaves the pause and before Finish, so its last buffers
        // still reach an open file.
        sound?.Stop(now);
        // A file that cannot be finished is reported as the take's failure rather than thrown,
        // unless the screen already gave a reason.
        try { writer.Finish(); }
        catch (Exception ex) when (SystemFailures.IsSystemFailure(ex))
        {
            failure ??= "the file could not be finished: " + SystemFailures.ForLog(ex);
        }
        Release();
        // The file may not exist when writing failed early; its size is then reported as zero.
        long size = File.Exists(file) ? new FileInfo(file).Length : 0;
        return new RecordingResult(file, length, new ByteCount(size), failure);
    }

    /// <summary>Lets go in the reverse order of taking: what sits on the device goes before the device.</summary>
    private void Release()
    {
        sound?.Dispose();
        video?.Dispose();
        writer?.Dispose();
        // Zero means not taken: a constructor failing part-way leaves the later handles unset.
        nint[] held = [manager, context, device];
        foreach (nint p in held)
            if (p != 0) Marshal.Release(p);
    }

    /// <summary>
    /// The screen the area is on; the area cut out of it. Throws when the area
    /// is on no screen or too little of it is.
    /// </summary>
    private static (GraphicsCaptureItem, DesktopRect?) MonitorItem(DesktopRect area)
    {
        // With this flag a rectangle on no screen yields no monitor instead of the nearest one, so
        // TryInfo fails and the take is refused.
        const uint defaultToNull = 0; // MONITOR_DEFAULTTONULL
        var rect = new WindowApi.Rect(area.X, area.Y, area.Right, area.Bottom);
        nint monitor = MonitorList.MonitorFromRect(in rect, defaultToNull);
        if (!MonitorList.TryInfo(monitor, out var info))
            throw new InvalidOperationException("The area is on no screen.");
        WindowApi.Rect screen = info.Monitor;
        // The area is clipped to its screen and made relative to the screen's top-left; an area
        // from x=-100 to 500 on a screen from 0 to 1920 becomes 0 to 500.
        int left = Math.Max(area.X, screen.Left) - screen.Left;
        int top = Math.Max(area.Y, screen.Top) - screen.Top;
        int right = Math.Min(area.Right, screen.Right) - screen.Left;
        int bottom = Math.Min(area.Bottom, screen.Bottom) - screen.Top;
        // Under two pixels either way is refused, because NV12 needs at least a 2×2 block.
        if (right - left < 2 || bottom - top < 2)
            throw new InvalidOperationException("The area is too small to record.");
        return (Direct3DDevices.MonitorItem(monitor),
            new DesktopRect(left, top, right - left, bottom - top));
    }
}

/// <summary>The sink writer: video and any sound as streams of one file.</summary>
internal sealed class RecordingWriter : IDisposable
{
    /// <summary>VT_UI4, the variant type the key-frame request is given in.</summary>
    private const ushort UInt32Variant = 19;

    /// <summary>
    /// Held for the whole of a write, not a field's length: the sink writer is
    /// not free-threaded, and sound and screen alike arrive on threads of their
    /// own; sharing it bare is a crash when the two do it at once.
    /// </summary>
    private readonly Lock gate = new();
    private readonly Owned<IMFSinkWriter> writer;
    /// <summary>
    /// The encoder's control for forcing a key frame; empty when the encoder
    /// does not offer one.
    /// </summary>
    private readonly Owned<ICodecAPI> codec;
    private readonly uint video;
    private readonly uint? sound;
    private readonly long keyFrameInterval;
    /// <summary>
    /// The one arithmetic for what a pause cost, so that sound lands on the
    /// same moment the picture does.
    /// </summary>
    private readonly PauseClock pauses = new();
    private long nextKeyFrame;
    private bool finished;

    /// <exception cref="System.Runtime.InteropServices.COMException">The machine will not encode this as asked.</exception>
    public RecordingWriter(string file, nint manager, RecordingPlan plan, bool withSound)
    {
        keyFrameInterval = plan.KeyFrameInterval.Ticks;
        using Owned<IMFAttributes> attributes = MediaFoundation.Attributes();
        // Encoding on the card, where the frames already are.
        attributes.Value.SetUINT32(MediaFoundation.HardwareTransforms, 1);
        attributes.Value.SetUnknown(MediaFoundation.SinkWriterDeviceManager, manager);
        writer = MediaFoundation.SinkWriter(file, attributes.Value);
        try
        {
            IMFSinkWriter sink = writer.Value;
            using (Owned<IMFMediaType> h264 = MediaFoundation.H264Type(plan))
            using (Owned<IMFMediaType> nv12 = MediaFoundation.VideoType(MediaFoundation.Nv12,
                       plan.Output, plan.Rate.FramesPerSecond))
            using (Owned<IMFAttributes> encoding = MediaFoundation.Attributes())
            {
                sink.AddStream(h264.Value, out video);
                // An I-frame at least once per key-frame interval, so the file
                // stitched after a pause starts where it says it does.
                encoding.Value.SetUINT32(MediaFoundation.GopSize,
                    (uint)(plan.Rate.FramesPerSecond * plan.KeyFrameInterval.TotalSeconds));
                sink.SetInputMediaType(video, nv12.Value, encoding.Value);
            }
            if (withSound)
            {
                using Owned<IMFMediaType> stored = MediaFoundation.SoundType(true);
                using Owned<IMFMediaType> handed = MediaFoundation.SoundType(false);
                sink.AddStream(stored.Value, out uint soundStream);
                // The stream's own type first, then what is handed to it.
                sink.SetInputMediaType(soundStream, handed.Value, null);
                sound = soundStream;
            }
            sink.BeginWriting();
            // Asked for only after BeginWriting, which is when the sink writer has its encoder
            // built for the stream.
            codec = KeyFrameControl(sink, video);
        }
        catch
        {
            writer.Dispose();
            throw;
        }
    }

    public bool IsPaused
    {
        get { using (gate.EnterScope()) return pauses.IsPaused; }
    }

    public void Pause(long at)
    {
        using (gate.EnterScope())
            pauses.Pause(at);
    }

    public void Resume(long at)
    {
        using (gate.EnterScope())
            pauses.Resume(at);
    }

    /// <summary>Where a moment of the capture lands once the pauses are shifted out.</summary>
    public long? InFile(long time)
    {
        using (gate.EnterScope())
            return pauses.Shift(time);
    }

    public void WriteVideo(IMFSample sample, long time)
    {
        using (gate.EnterScope())
        {
            // A moment inside a pause has no place in the file and is dropped; after Finish the
            // sink writer takes nothing more.
            if (finished || pauses.Shift(time) is not { } at)
                return;
            sample.SetSampleTime(at);
            // The key frame is forced by file time, not capture time, so the first frame after
            // every pause is an I-frame once the interval has passed since the last one.
            if (codec.Value is { } control && at >= nextKeyFrame)
            {
                control.SetValue(in MediaFoundation.ForceKeyFrame,
                    new PropVariant(UInt32Variant, 1L));
                // The next forced key frame is one interval after this one; with a two-second
                // interval and a frame at 4.0 s, the next is forced at or after 6.0 s.
                nextKeyFrame = at + keyFrameInterval;
            }
            writer.Value.WriteSample(video, sample);
        }
    }

    public void WriteSound(ReadOnlySpan<short> pcm, long time)
    {
        if (sound is not { } stream || pcm.IsEmpty) return;
        IReadOnlyList<(long From, long To, long Time)> kept;
        using (gate.EnterScope())
            kept = pauses.Kept(time, time + SoundMix.TimeOf(pcm.Length / 2).Ticks);
        int frames = pcm.Length / 2;
        // A buffer that straddles a pause comes back as up to two kept spans, each with its own
        // time in the file, so the sound around a pause is cut rather than shifted whole.
        foreach (var (from, to, at) in kept)
        {
            // Each stereo frame is two shorts, so a kept span's times become frame offsets clipped
            // to the buffer; e.g. a span starting 10 ms into a 48 kHz buffer begins at frame 480,
            // sample 960.
            int first = (int)Math.Min(frames, SoundMix.FrameAt(TimeSpan.FromTicks(from - time)));
            int last = (int)Math.Min(frames, SoundMix.FrameAt(TimeSpan.FromTicks(to - time)));
            if (last > first)
                WriteSoundPart(stream, pcm.Slice(first * 2, (last - first) * 2), at);
        }
    }

    private unsafe void WriteSoundPart(uint stream, ReadOnlySpan<short> pcm, long time)
    {
        int bytes = pcm.Length * sizeof(short);
        using Owned<IMFMediaBuffer> buffer = MediaFoundation.MemoryBuffer(bytes);
        buffer.Value.Lock(out nint destination, out _, out _);
        pcm.CopyTo(new Span<short>((void*)destination, pcm.Length));
        buffer.Value.Unlock();
        buffer.Value.SetCurrentLength((uint)bytes);
        using Owned<IMFSample> sample = MediaFoundation.Sample();
        sample.Value.AddBuffer(buffer.Value);
        sample.Value.SetSampleTime(time);
        sample.Value.SetSampleDuration(SoundMix.TimeOf(pcm.Length / 2).Ticks);
        // The finished check repeats here because Finish may have run while this sample was being
        // built without the gate.
        using (gate.EnterScope())
            if (!finished) writer.Value.WriteSample(stream, sample.Value);
    }

    /// <summary>Closes the file so that what was written is a playable one.</summary>
    public void Finish()
    {
        using (gate.EnterScope())
        {
            if (finished) return;
            finished = true;
            writer.Value.FinishFile();
        }
    }

    public void Dispose()
    {
        codec.Dispose();
        writer.Dispose();
    }

    /// <summary>The encoder's control for forcing a key frame, or empty when it has none.</summary>
    private static Owned<ICodecAPI> KeyFrameControl(IMFSinkWriter sink, uint stream)
    {
        Guid service = Guid.Empty;
        if (sink.GetServiceForStream(stream, in service, typeof(ICodecAPI).GUID,
                out nint found) < 0)
            return default;
        Owned<ICodecAPI> control = ComObjects.Take<ICodecAPI>(found);
        // Zero is S_OK: the control is kept only when the encoder says it can force a key frame;
        // otherwise it is released.
        if (control.Value?.IsSupported(in MediaFoundation.ForceKeyFrame) == 0) return control;
        control.Dispose();
        return default;
    }
}

/// <summary>
/// The screen, frame by frame, into the file. Windows hands over a frame when
/// something changed; one is written at most once per frame interval, and the
/// newest one is written again once a key-frame interval passed without a new
/// one, so that a still screen keeps its place in the file.
/// </summary>
internal sealed class ScreenVideo : IDisposable
{
    private static readonly TimeSpan Check = TimeSpan.FromMilliseconds(100);
    /// <summary>The frames are ours until a conversion has them written out.</summary>
    private const int PoolBuffers = 3;
    private const uint SamplesKept = 8;
    /// <summary>D3D11_BIND_RENDER_TARGET | D3D11_BIND_VIDEO_ENCODER: Convert writes the texture and the encoder reads it.</summary>
    private const uint RenderTargetAndEncoder = 0x20 | 0x400;
    /// <summary>MF_E_SAMPLEALLOCATOR_EMPTY: every sample is still with the encoder.</summary>
    private const int SamplesAllInUse = unchecked((int)0xC00D4A3E);

    private readonly RecordingWriter writer;
    private readonly nint device, context;
    private readonly IDirect3DDevice captureDevice;
    private readonly DesktopRect? area;
    private readonly PixelSize output;
    /// <summary>The surfaces frames are stored in until the encoder is done with them.</summary>
    private readonly Owned<IMFVideoSampleAllocatorEx> allocator;
    private readonly GraphicsCaptureItem item;
    private readonly Direct3D11CaptureFramePool pool;
    private readonly GraphicsCaptureSession session;
    private readonly long minimumGap, repeatGap;

    /// <summary>When the writer was last handed a frame; negative means never.</summary>
    private long lastWritten = -1;

    /// <summary>
    /// The newest frame seen, not all of them: one arriving sooner than a frame
    /// interval after the last one written is held until Repeat writes it.
    /// </summary>
    private Direct3D11CaptureFrame? held;
    private long heldTime;
    private bool heldWritten;
    private bool stopped;
    private AreaConverter? converter;
    private (PixelSize Surface, DesktopRect Area) converted;
    private SizeInt32 frameSize;
    private readonly System.Threading.Timer repeat;
    private readonly long start;
    private readonly Lock gate = new();

    public ScreenVideo(nint device, nint context, nint manager, GraphicsCaptureItem item,
        DesktopRect? area, RecordingPlan plan, bool showsPointer, RecordingWriter writer, long start)
    {
        this.device = device;
        this.context = context;
        this.item = item;
        this.area = area;
        this.writer = writer;
        this.start = start;
        output = plan.Output;
        // One millisecond short of the frame interval, so frames arriving on a slightly early
        // timer beat are not skipped; at 30 fps that is 333,333 − 10,000 ticks.
        minimumGap = TimeSpan.TicksPerSecond / plan.Rate.FramesPerSecond
            - TimeSpan.TicksPerMillisecond;
        repeatGap = plan.KeyFrameInterval.Ticks;
        frameSize = item.Size;
        try
        {
            captureDevice = Direct3DDevices.WinRtDevice(device);
            allocator = MediaFoundation.SampleAllocator();
            using (Owned<IMFAttributes> settings = MediaFoundation.Attributes())
            using (Owned<IMFMediaType> nv12 = MediaFoundation.VideoType(
                       MediaFoundation.Nv12, plan.Output, plan.Rate.FramesPerSecond))
            {
                settings.Value.SetUINT32(MediaFoundation.AllocatorBindFlags,
                    RenderTargetAndEncoder);
                allocator.Value.SetDirectXManager(manager);
                // The allocator keeps between 2 and SamplesKept surfaces; once all are with the
                // encoder, Write drops frames instead of waiting.
                allocator.Value.InitializeSampleAllocatorEx(
                    2, SamplesKept, settings.Value, nv12.Value);
            }
            pool = Direct3D11CaptureFramePool.CreateFreeThreaded(captureDevice,
                DirectXPixelFormat.B8G8R8A8UIntNormalized, PoolBuffers, frameSize);
            pool.FrameArrived += OnFrame;
            item.Closed += OnClosed;
            session = pool.CreateCaptureSession(item);
            session.IsCursorCaptureEnabled = showsPointer;
            session.IsBorderRequired = false;
            repeat = new System.Threading.Timer(_ => Repeat());
        }
        catch
        {
            Dispose();
            throw;
        }
    }

    public void Start()
    {
        session.StartCapture();
        // The repeat check starts only with the capture, so no still frame is written before the
        // first real one.
        repeat.Change(Check, Check);
    }

    /// <summary>The capture ended on its own: the reason, and whether it failed.</summary>
    public event Action<string, bool>? Ended;

    public void Pause(long time)
    {
        using (gate.EnterScope())
        {
            // What is on screen now is what should continue when this is over.
            WriteHeld(time);
            // Never before the last frame written, so the pause does not cut
            // into it.
            writer.Pause(Math.Max(time, lastWritten + 1L));
        }
    }

    public void Resume(long time)
    {
        using (gate.EnterScope())
        {
            // The writer resumes first, so that the frame written next lands
            // after the pause.
            writer.Resume(time);
            // One frame of what the screen had become, so the file picks up
            // where the screen is now.
            WriteHeld(time);
        }
    }

    /// <summary>
    /// Writes what is on screen now, unless the take is paused, and takes no
    /// more frames after it.
    /// </summary>
    public void Stop(long time)
    {
        using (gate.EnterScope())
        {
            // A paused take already ends on the frame written at the pause.
            if (!writer.IsPaused)
                WriteHeld(time);
            stopped = true;
        }
    }

    public void Dispose()
    {
        repeat?.Dispose();
        // Every handle and the stopped flag are only ever touched under the
        // gate: a frame still arriving after the last write would look at a
        // handle being disposed beside it. Taking the gate here lets the last
        // one finish before the handle goes, and then refuses the rest.
        using (gate.EnterScope())
        {
            stopped = true;
            held?.Dispose();
            held = null;
            if (pool != null) pool.FrameArrived -= OnFrame;
            item.Closed -= OnClosed;
            session?.Dispose();
            pool?.Dispose();
            (captureDevice as IDisposable)?.Dispose();
        }
        // The converter and allocator are let go outside the gate: the capture is already stopped,
        // so no frame can reach them now.
        converter?.Dispose();
        allocator.Value?.UninitializeSampleAllocator();
        allocator.Dispose();
    }

    private void OnFrame(Direct3D11CaptureFramePool sender, object args)
    {
        // Everything in here uses handles that are disposed on the recording's
        // own thread, so it holds the gate for all of it: disposing one of them
        // beside it is a crash.
        using (gate.EnterScope())
        {
            if (stopped || sender.TryGetNextFrame() is not { } frame) return;
            bool resized = frame.ContentSize != frameSize;
            if (resized && !CanResize(frame.ContentSize))
            {
                frame.Dispose();
                return;
            }
            // The presenter recycles what it hands over the moment the next one
            // is there, so anything kept past this looks at a texture that is
            // being drawn into again.
            held?.Dispose();
            held = frame;
            // The frame's own time on the take's clock; none before the start.
            heldTime = Math.Max(0,
                frame.SystemRelativeTime.Ticks - start);
            heldWritten = false;
            // Written at once when it is the first frame, at time 0, or comes a
            // frame interval after the last one; otherwise held for Repeat.
            if (!writer.IsPaused && (lastWritten < 0 || heldTime - lastWritten >= minimumGap))
                Write(frame, lastWritten < 0 ? 0 : heldTime);
            // A resize has to take effect here: until it does the pool keeps
            // presenting at the size it was built at, and Convert would copy a
            // fixed-size region between textures of two different sizes.
            if (resized)
                Recreate(sender, frame.ContentSize);
        }
    }

    /// <summary>
    /// Whatever is on screen right now, at the given moment, when that moment
    /// is later than the last frame written.
    /// </summary>
    private void WriteHeld(long time)
    {
        if (!stopped && held != null && time > lastWritten)
            Write(held, time);
    }

    private void Repeat()
    {
        using (gate.EnterScope())
        {
            if (stopped || held == null || writer.IsPaused) return;
            long clock = QpcClock.Now - start;
            // A held frame not yet written goes in once a frame interval is up;
            // one already written goes in again once a repeat interval passed
            // without a new one.
            if (!heldWritten && clock - lastWritten >= minimumGap)
                Write(held, Math.Max(heldTime, lastWritten + minimumGap));
            else if (heldWritten && clock - lastWritten >= repeatGap)
                Write(held, clock);
        }
    }

    private void Write(Direct3D11CaptureFrame frame, long time)
    {
        try
        {
            int hr = allocator.Value.AllocateSample(out nint raw);
            // A dropped frame leaves lastWritten and heldWritten as they were, so Repeat tries the
            // held frame again on its next check.
            if (hr == SamplesAllInUse) return; // The encoder is behind; this frame is dropped.
            Marshal.ThrowExceptionForHR(hr);
            using Owned<IMFSample> sample = ComObjects.Take<IMFSample>(raw);
            sample.Value.GetBufferByIndex(0, out nint bufferRaw);
            using Owned<IMFMediaBuffer> buffer = ComObjects.Take<IMFMediaBuffer>(bufferRaw);
            var dxgiBuffer = (IMFDXGIBuffer)buffer.Value;
            dxgiBuffer.GetResource(in Direct3D.Texture2DId, out nint encoder);
            dxgiBuffer.GetSubresourceIndex(out uint slice);
            nint surface = Direct3D.Texture(frame.Surface);
            try
            {
                // A capture of one area of a screen is that area, and an odd
                // width is none of the encoder's business.
                ConverterFor(frame).Convert(surface, encoder, slice);
            }
            finally
            {
                Marshal.Release(surface);
                Marshal.Release(encoder);
            }
            ((IMF2DBuffer)buffer.Value).GetContiguousLength(out uint written);
            buffer.Value.SetCurrentLength(written);
            // The duration always uses the highest rate; the real spacing comes from the sample
            // times.
            sample.Value.SetSampleDuration(TimeSpan.TicksPerSecond / RecordingPlan.MaxRate.FramesPerSecond);
            writer.WriteVideo(sample.Value, time);
            // Only a frame that reached the writer moves lastWritten, so the gap checks are
            // against what is really in the file.
            lastWritten = time;
            heldWritten = true;
        }
        catch (Exception ex) when (SystemFailures.IsSystemFailure(ex))
        {
            // A failed write ends the take through End, which stops further frames and reports the
            // reason once.
            End("a frame could not be written: " + SystemFailures.ForLog(ex), failed: true);
        }
    }

    private void OnClosed(GraphicsCaptureItem sender, object args)
    {
        using (gate.EnterScope())
            End(area is null ? "its window closed" : "its screen went away", failed: false);
    }

    /// <summary>A window's new size is taken on; a screen that changes size ends the take.</summary>
    private bool CanResize(SizeInt32 size)
    {
        // The pool keeps presenting at the size it was built at, and the area
        // cut out of the screen no longer matches it.
        if (area is not null)
        {
            End("the screen changed size", failed: false);
            return false;
        }
        // Zero is a window being minimised or closed: such a frame is dropped.
        return size.Width > 0 && size.Height > 0;
    }

    private void Recreate(Direct3D11CaptureFramePool sender, SizeInt32 size)
    {
        frameSize = size;
        try { sender.Recreate(captureDevice, DirectXPixelFormat.B8G8R8A8UIntNormalized,
                  PoolBuffers, size); }
        catch (Exception ex) when (SystemFailures.IsSystemFailure(ex))
        {
            End("the frame pool could not take the new size: " + SystemFailures.ForLog(ex),
                failed: true);
        }
    }

    /// <summary>The conversion belongs to the frame's own picture, not to the first one taken.</summary>
    private AreaConverter ConverterFor(Direct3D11CaptureFrame frame)
    {
        var surface = frame.Surface.Description;
        var size = new PixelSize(surface.Width, surface.Height);
        DesktopRect source = area ?? new DesktopRect(0, 0,
            Math.Min(frame.ContentSize.Width, size.Width),
            Math.Min(frame.ContentSize.Height, size.Height));
        // A new converter is built only when the surface size or the source area changes; a window
        // resize is the usual case.
        if (converter == null || converted.Surface != size || converted.Area != source)
        {
            converter?.Dispose();
            // Cleared before building, so a failing constructor leaves no disposed converter
            // behind for the next frame.
            converter = null;
            converter = new AreaConverter(device, context, size, source, output);
            converted = (size, source);
        }
        return converter;
    }

    private void End(string reason, bool failed)
    {
        // A second report is never for the frames already behind it.
        if (stopped) return;
        stopped = true;
        Ended?.Invoke(reason, failed);
    }
}
