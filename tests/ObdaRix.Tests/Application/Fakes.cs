using System.Net;
using System.Reflection;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Tests.Infrastructure;
using ObdaRix.Wire;

namespace ObdaRix.Tests.Application;

/// <summary>Stand-ins for the Application's ports: the ones that end in Windows, a device, the engine or the backend.</summary>
internal static class Fakes
{
    /// <summary>A port whose members do nothing and answer the default.</summary>
    public static T Null<T>() where T : class => DispatchProxy.Create<T, NullPort>();

    /// <summary>
    /// Answers every call with the default of its return type, so a port the test ignores never
    /// throws.
    /// </summary>
    public class NullPort : DispatchProxy
    {
        /// <summary>
        /// System.Void counts as a value type, so it is excluded here: creating an instance of it
        /// would throw.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method is { ReturnType: { IsValueType: true } type } && type != typeof(void) ? Activator.CreateInstance(type)
            : method?.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }

    /// <summary>
    /// Keeps the listener so a test can report displays as if discovery had found them.
    /// </summary>
    public sealed class Discovery : IDisplayDiscovery
    {
        public IDiscoveryListener? Listener { get; private set; }

        public IDisposable Start(IDiscoveryListener listener)
        {
            Listener = listener;
            return new Nothing();
        }
    }

    /// <summary>Time that moves only when a test moves it; timers fire, in order, as it passes them.</summary>
    public sealed class Clock : IClock
    {
        /// <summary>
        /// Order breaks ties between timers due at the same moment, so they fire in the order they
        /// were scheduled.
        /// </summary>
        private readonly List<(TimeSpan At, long Order, Action Action, Nothing Handle)> timers = [];
        private long order;
        public TimeSpan Elapsed { get; private set; }
        /// <summary>
        /// Ticks are 100 ns each, so this is nanoseconds: 1 s = 10_000_000 ticks = 1_000_000_000
        /// ns.
        /// </summary>
        public MonotonicInstant Now => new(Elapsed.Ticks * 100);
        /// <summary>
        /// Wall time starts at the Unix epoch and moves only with Elapsed.
        /// </summary>
        public DateTimeOffset WallNow => DateTimeOffset.UnixEpoch + Elapsed;

        public IDisposable Schedule(TimeSpan delay, Action action)
        {
            var handle = new Nothing();
            // A timer's due time is taken from Elapsed when it is scheduled, not from when it is
            // found.
            timers.Add((Elapsed + delay, order++, action, handle));
            return handle;
        }

        /// <summary>
        /// Queued work runs inline, so it has finished before Queue returns.
        /// </summary>
        public void Queue(IThreadPoolWorkItem work) => work.Execute();

        /// <summary>
        /// Fires, in time order, every timer due up to the new time, including timers those timers
        /// schedule.
        /// </summary>
        public void Advance(TimeSpan by)
        {
            var until = Elapsed + by;
            // When no timer is due, FirstOrDefault gives a default tuple whose Action is null,
            // which ends the loop.
            while (timers.Where(timer => timer.At <= until).OrderBy(timer => (timer.At, timer.Order)).FirstOrDefault() is { Action: not null } next)
            {
                timers.Remove(next);
                // Time steps to each timer's own moment, so a timer that reads the clock sees when
                // it was due.
                Elapsed = next.At;
                // A disposed handle cancels its timer: the timer is still removed, but it does not
                // run.
                if (!next.Handle.IsDisposed) next.Action();
            }

            // Time ends exactly at the target, even when the last timer was due earlier.
            Elapsed = until;
        }
    }

    public sealed class Links : ILinkFacts
    {
        public LinkFactsSnapshot Current { get; set; } = LinkFactsSnapshot.Empty;
        public IDisposable Watch(ILinkFactsListener listener) => new Nothing();
    }

    public sealed class Settings : ISettingsStore
    {
        public Dictionary<string, object?> Values { get; } = [];
        /// <summary>
        /// A stored value is cast to the key's type; a missing name gives the key's default.
        /// </summary>
        public T Read<T>(SettingKey<T> key) => Values.TryGetValue(key.Name, out var value) ? (T)value! : key.Default;
        public void Write<T>(SettingKey<T> key, T value) => Values[key.Name] = value;
        /// <summary>
        /// Matching names are copied first, since removing entries while going through Keys would
        /// throw.
        /// </summary>
        public void Remove(Func<string, bool> covers) { foreach (var name in Values.Keys.Where(covers).ToList()) Values.Remove(name); }
    }

    public sealed class SecureStore : ISecureStore
    {
        public Dictionary<string, byte[]> Values { get; } = [];
        public SecureRead Read(string name) => Values.TryGetValue(name, out var value) ? SecureRead.Found(value) : SecureRead.Absent;
        /// <summary>
        /// The span is copied into an array, since a span cannot be kept past the call.
        /// </summary>
        public bool Write(string name, ReadOnlySpan<byte> value) { Values[name] = value.ToArray(); return true; }
        public void Delete(string name) => Values.Remove(name);
    }

    public sealed class KnownDisplays : IKnownDisplays
    {
        public Dictionary<InstallationId, KnownDisplay> Saved { get; } = [];
        public IReadOnlyList<KnownDisplay> Load() => [.. Saved.Values];
        public void Save(KnownDisplay display) => Saved[display.Id] = display;
        public void Forget(InstallationId display) => Saved.Remove(display);
    }

    public sealed class Analytics : IAnalyticsRecorder
    {
        public List<AnalyticsEvent> Events { get; } = [];
        public void Record(AnalyticsEvent analyticsEvent) => Events.Add(analyticsEvent);
    }

    /// <summary>Windows' input injection, as the helper process would receive it.</summary>
    public sealed class Input : IInputPoster
    {
        public List<PointerUpdate> Pointers { get; } = [];
        public TimeSpan DoubleClickTime => TimeSpan.FromMilliseconds(500);
        public void Pointer(InstallationId display, PointerUpdate update) => Pointers.Add(update);
        public void Wheel(InstallationId display, WheelDelta delta) { }
        public void Pen(InstallationId display, PenUpdate update) { }
        public void Touch(InstallationId display, IReadOnlyList<TouchContact> contacts) { }
    }

    public sealed class Sharing : ISmoothnessSharing, IComputerHardware
    {
        /// <summary>
        /// Results are kept so a test can see what was shared; sharing always succeeds.
        /// </summary>
        public List<SharedSmoothnessResult> Shared { get; } = [];
        public string Model() => "Surface Laptop 7";

        public Task<SmoothnessShareFailure?> ShareAsync(SharedSmoothnessResult result, CancellationToken cancellation)
        {
            Shared.Add(result);
            return Task.FromResult<SmoothnessShareFailure?>(null);
        }
    }

    public sealed class Nothing : IDisposable
    {
        public bool IsDisposed { get; private set; }
        public void Dispose() => IsDisposed = true;
    }

    /// <summary>
    /// The native engine and the display driver as the sessions see them: what is dialled and sent, the
    /// streams started, the virtual monitors added, and the Windows desktop those monitors join.
    /// </summary>
    public sealed class Engine : IDisplayConnections, IPictureStreams, ISpeedTestSender, IVirtualMonitors,
        IEncoderCapabilities, ICursorWatch, IDesktopLayout, IMediaChannels
    {
        /// <summary>
        /// The adapter monitors are added on until another one is chosen.
        /// </summary>
        public static readonly GpuAdapter Gpu = new(0x1234);
        /// <summary>
        /// One counter numbers sessions, streams, monitors and media alike, so no two handles ever
        /// share a number.
        /// </summary>
        private uint next = 1;
        public List<(SessionDial Dial, IConnectionListener Listener, EngineSession Session)> Dials { get; } = [];
        public List<(EngineSession Session, object Message)> Sent { get; } = [];
        public HashSet<EngineSession> Closed { get; } = [];
        public Dictionary<EngineStream, StreamConfig> Streams { get; } = [];
        private readonly Dictionary<EngineStream, EngineSession> streamSessions = [];
        public List<(EngineSession Session, SpeedTestPlan Plan)> SpeedTests { get; } = [];
        public Dictionary<VirtualMonitorId, (MonitorRequest Request, PixelSize Size)> Monitors { get; } = [];
        public Dictionary<EngineMedia, (MediaChannel Channel, InstallationId Display)> Media { get; } = [];
        public StreamStatistics Statistics { get; set; } = null!;

        public Clock? Clock { get; set; }
        /// <summary>
        /// The listener of the latest dial; it throws before anything has been dialled.
        /// </summary>
        public IConnectionListener Listener => Dials[^1].Listener;
        /// <summary>
        /// Messages are stamped with the test clock, or with the default instant when no clock is
        /// set.
        /// </summary>
        private MonotonicInstant At => Clock?.Now ?? default;
        public IEnumerable<T> SentOf<T>() => Sent.Select(sent => sent.Message).OfType<T>();

        public EngineSession? Open(SessionDial dial, IConnectionListener listener)
        {
            var session = new EngineSession(next++);
            Dials.Add((dial, listener, session));
            return session;
        }

        public void Close(EngineSession session)
        {
            // Closing a connection ends the streams that ride on it.
            Closed.Add(session);
            // Streams are found through the session they started on; monitors and media stay open.
            foreach (var stream in streamSessions.Where(riding => riding.Value == session).Select(riding => riding.Key).ToList())
                Stop(stream);
        }

        public bool Send(EngineSession session, ushort kind, ReadOnlySpan<byte> body)
        {
            // The bytes are parsed back into the message, so tests check what actually went over
            // the wire; a message that fails to decode throws here.
            Sent.Add((session, (object)((ParsedControl.Decoded)ControlMessages.Parse(kind, body, false)).Message));
            return true;
        }

        /// <summary>
        /// Nothing is ever queued, so the drained callback is never kept.
        /// </summary>
        public bool HasQueued(EngineSession session, Action drained) => false;

        /// <summary>The display says something on the latest connection.</summary>
        public void Say(IControlMessage message) =>
            Listener.Received(ControlMessages.KindOf(message), ControlMessages.Serialize(message), At);

        /// <summary>
        /// The display's half of a speed test over a link of <paramref name="megabits"/>: it echoes every clock probe (every
        /// <paramref name="stallEvery"/>th one 50 ms late) and reports every burst phase with <paramref name="outcome"/>, while
        /// time passes, until nothing is left to answer for 1.5 s.
        /// </summary>
        public void AnswerSpeedTests(Clock clock, double megabits, int stallEvery = 0, string outcome = "completed")
        {
            var answered = 0;
            var phases = 0;
            // The loop ends after 300 quiet steps of 5 ms, 1.5 s with nothing new to answer.
            for (var idle = 0; idle < 300; idle++)
            {
                // New probes or new speed tests reset the quiet count.
                if (SentOf<TimeProbe>().Count() > answered || SpeedTests.Count > phases) idle = 0;
                foreach (var probe in SentOf<TimeProbe>().Skip(answered).ToList())
                {
                    // With stallEvery 3, every third probe is answered 50_000_000 ns (50 ms) late.
                    // The count moves up only when stallEvery is above zero.
                    var late = stallEvery > 0 && ++answered % stallEvery == 0 ? 50_000_000 : 0;
                    // With no stalls the count is not moved above, so it moves here.
                    if (stallEvery == 0) answered++;
                    Say(new TimeReply(probe.Probe, probe.Sent, probe.Sent + late, probe.Sent + late));
                }

                foreach (var (session, plan) in SpeedTests.Skip(phases).ToList())
                {
                    phases++;
                    // A burst's length in ns: 1_000_000 bytes at 400 Mbit/s is 8e6 / 4e8 s =
                    // 20_000_000 ns.
                    var burst = (long)(plan.BurstBytes * 8 / (megabits * 1e6) * 1e9);
                    var starts = Enumerable.Range(0, plan.Bursts)
                        .Select(index => At + TimeSpan.FromTicks(index * Math.Max(burst, (long)plan.Spacing.TotalNanoseconds) / 100)).ToList();
                    var listener = Dials.Single(dial => dial.Session == session).Listener;
                    listener.SpeedTestSent(new SpeedTestSent(plan.Test, SpeedTestSendOutcome.Sent, starts));
                    var report = new SpeedTestReport(plan.Test, outcome,
                        [.. starts.Select((start, index) => new long[] { index, start.Nanoseconds + 1_000_000, start.Nanoseconds + 1_000_000 + burst })]);
                    listener.Received(SpeedTestReport.Kind, ControlMessages.Serialize(report), At);
                }

                // Moving the clock lets the sessions' timers send the next probes and bursts.
                clock.Advance(TimeSpan.FromMilliseconds(5));
            }
        }

        /// <summary>Codecs whose streams the engine cannot start.</summary>
        public HashSet<CodecKind> Refused { get; } = [];

        public EngineStream? Start(EngineSession session, StreamConfig config, out bool sessionClosed)
        {
            sessionClosed = false;
            // A refused codec gives no stream and leaves the session open.
            if (Refused.Contains(config.Codec)) return null;
            var stream = new EngineStream(next++);
            Streams[stream] = config;
            streamSessions[stream] = session;
            return stream;
        }

        public bool Reconfigure(EngineStream stream, StreamConfig config)
        {
            Streams[stream] = config;
            return true;
        }

        public void RequestPicture(EngineStream stream) { }
        public void TilesReceived(EngineStream stream, uint generation, ulong sequence) { }
        public void WithdrawTiles(EngineStream stream) { }
        public void Hold(EngineStream stream, bool held) { }
        public StreamStatistics ReadStatistics(EngineStream stream) => Statistics;
        public void Stop(EngineStream stream) => Streams.Remove(stream);

        bool ISpeedTestSender.Start(EngineSession session, SpeedTestPlan plan)
        {
            SpeedTests.Add((session, plan));
            return true;
        }

        void ISpeedTestSender.Cancel(EngineSession session, int test) { }

        public VirtualMonitor Add(MonitorRequest request, out int error)
        {
            error = 0;
            var id = new VirtualMonitorId(next++);
            // A new monitor starts at the size of its first mode.
            Monitors[id] = (request, request.Modes[0].Size);
            // The output's target id is the monitor id, which is what Bounds looks it up by.
            return new VirtualMonitor(id, new MonitorOutput(RenderAdapter!.Value, id.Value));
        }

        public bool Prefer(VirtualMonitorId monitor, MonitorMode mode)
        {
            // Choosing a mode changes only the size kept for the monitor.
            Monitors[monitor] = Monitors[monitor] with { Size = mode.Size };
            return true;
        }

        public void Remove(VirtualMonitorId monitor) => Monitors.Remove(monitor);
        /// <summary>
        /// Connector 0 exists only while a monitor for the display is present.
        /// </summary>
        public int? Connector(InstallationId display) => Monitors.Values.Any(added => added.Request.Display == display) ? 0 : null;
        public List<InstallationId> ForgottenConnectors { get; } = [];
        public void ForgetConnector(InstallationId display) => ForgottenConnectors.Add(display);
        /// <summary>
        /// Monitors are listed on whatever adapter renders now, not on the one they were added
        /// with.
        /// </summary>
        public IReadOnlyList<VirtualMonitor> Current => [.. Monitors.Keys.Select(id => new VirtualMonitor(id, new MonitorOutput(RenderAdapter!.Value, id.Value)))];
        public GpuAdapter? RenderAdapter { get; private set; } = Gpu;

        public bool RenderOn(GpuAdapter adapter)
        {
            RenderAdapter = adapter;
            return true;
        }
        public event Action? MonitorsLost { add { } remove { } }

        public static readonly GpuAdapter OtherGpu = new(0x5678);
        public IReadOnlyList<Gpu> Gpus() => [new(Gpu, "Built-in GPU", "PCI\\VEN_1234"), new(OtherGpu, "Discrete GPU", "PCI\\VEN_5678")];
        public EncoderCapabilities Query() => QueryOnly(RenderAdapter!.Value, false);
        public EncoderCapabilities Query(GpuAdapter preferred) => QueryOnly(preferred, false);
        /// <summary>
        /// The encoder limit is 4096x4096 on any adapter.
        /// </summary>
        public EncoderCapabilities QueryOnly(GpuAdapter adapter, bool onDesktop) => new(new PixelSize(4096, 4096), new PixelSize(4096, 4096), adapter);
        public TileEncoderProbeAnswer Probe { get; set; } = new TileEncoderProbeAnswer.Unsupported();
        public TileEncoderProbeAnswer ProbeTiles() => Probe;
        public ScaledEncodeCost ScaleCost(ScaledEncodeProbe probe) => null!;

        public IDisposable? Watch(VirtualMonitorId monitor, ICursorListener listener) => new Nothing();

        public MonitorBounds? Bounds(MonitorOutput output) =>
            Monitors.TryGetValue(new VirtualMonitorId(output.TargetId), out var added)
                ? new MonitorBounds(-added.Size.Width, 0, added.Size.Width, added.Size.Height)
                : null;

        public bool IsMirrored(MonitorOutput output) => false;

        public bool Join(MonitorOutput output, out IReadOnlyList<DesktopAttempt> attempts)
        {
            attempts = [];
            return true;
        }

        public bool Resize(MonitorOutput output, PixelSize size, out IReadOnlyList<DesktopAttempt> attempts)
        {
            // Resizing reports one attempt allowing changes and always succeeds.
            attempts = [new DesktopAttempt(DesktopChangeWay.AllowChanges, 0)];
            return true;
        }

        public EngineMedia? Open(EngineSession session, MediaChannel channel, InstallationId display, IMediaChannelListener listener)
        {
            var media = new EngineMedia(next++);
            Media[media] = (channel, display);
            return media;
        }

        public MediaStatistics ReadStatistics(EngineMedia media) => new(0, 0, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero);
        public void SetSoundLevel(EngineMedia media, SoundLevel level) { }
        public void SetCameraClockOffset(EngineMedia media, long displayToComputerNanoseconds) { }
        public void Close(EngineMedia media) => Media.Remove(media);
    }

    public sealed class Volume : IOutputVolume
    {
        /// <summary>
        /// Windows' output starts at half volume and not muted.
        /// </summary>
        public VolumeReading? Reading { get; set; } = new(new VolumeState(0.5, false), 1);
        public List<VolumeState> Written { get; } = [];
        public VolumeReading? Read() => Reading;
        public bool Write(VolumeState state) { Written.Add(state); return true; }
        public IDisposable Watch(IOutputVolumeListener listener) => new Nothing();
    }

    /// <summary>Windows' virtual cameras: the ones listed, and who is told when an app uses one.</summary>
    public sealed class Cameras : IVirtualCameras
    {
        public Dictionary<InstallationId, (string Name, PixelSize Largest, ICameraDemandListener Listener)> Listed { get; } = [];

        public IVirtualCamera? Create(InstallationId display, string name, PixelSize largest, ICameraDemandListener listener)
        {
            // A second camera for the same display replaces the first in the list.
            Listed[display] = (name, largest, listener);
            // Disposing the camera takes it off the list, as an app would then no longer see it.
            return new Camera(() => Listed.Remove(display));
        }

        private sealed class Camera(Action removed) : IVirtualCamera
        {
            public void Dispose() => removed();
        }
    }

    /// <summary>The engine's files channels: what was opened and what went out on them.</summary>
    public sealed class FilesChannels : IFilesChannels
    {
        public List<(FilesDial Dial, IFilesChannelListener Listener)> Opened { get; } = [];
        public List<object> Sent { get; } = [];

        public EngineFiles? Open(EngineSession session, FilesDial dial, IFilesChannelListener listener)
        {
            Opened.Add((dial, listener));
            // Channel handles count from 1 in the order they open.
            return new EngineFiles((uint)Opened.Count);
        }

        public FilesSendResult Send(EngineFiles files, ushort kind, ReadOnlySpan<byte> body)
        {
            // Sent messages are parsed back from their bytes, like the engine's control messages.
            Sent.Add(((ParsedControl.Decoded)ControlMessages.Parse(kind, body, false)).Message);
            return FilesSendResult.Sent;
        }

        public FilesSendResult SendContent(EngineFiles files, uint request, ulong offset, ReadOnlySpan<byte> chunk) => FilesSendResult.Sent;
        public void Close(EngineFiles files) { }
        public ConnectionIdentity IdentityKey(ReadOnlySpan<byte> seed) => new(seed);

        /// <summary>The display answers on the latest files channel.</summary>
        public void Say(IControlMessage message) => Opened[^1].Listener.Received(ControlMessages.KindOf(message), ControlMessages.Serialize(message));
    }

    /// <summary>Windows' synced file roots, the places File Explorer shows.</summary>
    public sealed class Roots : IFileSyncRoots
    {
        public Dictionary<InstallationId, (string Name, IFileSyncRootListener Listener)> Connected { get; } = [];
        public Dictionary<InstallationId, IReadOnlyList<FileRootFolder>> Shown { get; } = [];
        public IReadOnlyList<FileSyncRootEntry> Registered() => [];
        public bool Connect(InstallationId display, string name, IFileSyncRootListener listener) { Connected[display] = (name, listener); return true; }
        public void Remove(InstallationId display) => Connected.Remove(display);
        public void ShowRoots(InstallationId display, IReadOnlyList<FileRootFolder> roots) => Shown[display] = roots;
        public FileLocation ShownFolder(InstallationId display, uint root, IReadOnlyList<string> path) => new(root, path, 0);
        public IReadOnlyList<FileLocation> ShownFolders(InstallationId display) => [];
        public void Refresh(InstallationId display, FileLocation folder, IReadOnlyList<FileEntry> entries) { }
        public void LookAgain(InstallationId display) { }
        public Task<ulong?> LocalSize(InstallationId display, FileLocation folder) => Task.FromResult<ulong?>(null);
        /// <summary>
        /// Revealing succeeds only while the display's root is connected.
        /// </summary>
        public Task<bool> Reveal(InstallationId display) => Task.FromResult(Connected.ContainsKey(display));
    }

    /// <summary>This PC's keyboard and mouse, taken while a display is controlled.</summary>
    public sealed class Capture : IDesktopInputCapture
    {
        public IDesktopInputListener? Taker { get; private set; }
        public DesktopPoint? Pointer() => new DesktopPoint(-100, 100);
        /// <summary>
        /// Taking the keyboard and mouse starts at the origin at 96 DPI.
        /// </summary>
        public CaptureOrigin? Start(IDesktopInputListener taker) { Taker = taker; return new CaptureOrigin(new DesktopPoint(0, 0), 96, false, 0, false); }
        public void Stop() => Taker = null;
    }

    public sealed class Sounds : IErrorSound, IScreenWaker, IWakePacketSender
    {
        public int Errors { get; private set; }
        public int ScreensLit { get; private set; }
        public List<(byte[] Datagram, int Port)> Packets { get; } = [];
        public void Play() => Errors++;
        public void LightScreens() => ScreensLit++;
        /// <summary>
        /// Every datagram is kept with its port; the send reports 0.
        /// </summary>
        public int Send(byte[] datagram, int port) { Packets.Add((datagram, port)); return 0; }
    }

    /// <summary>Windows' hot keys for the window rows: what is registered, and a key pressed.</summary>
    public sealed class WindowKeys : IWindowHotKeys
    {
        public Dictionary<WindowShortcutRow, ShortcutModifiers> Registered { get; } = [];
        public HashSet<ShortcutKey> HeldElsewhere { get; } = [];
        public event Action<WindowShortcutRow, ShortcutKey>? Pressed;
        public void Press(WindowShortcutRow row, ShortcutKey key) => Pressed?.Invoke(row, key);

        public IReadOnlyDictionary<ShortcutKey, HotKeyRegistration> Register(WindowShortcutRow row, ShortcutModifiers modifiers,
            IReadOnlyCollection<ShortcutKey> keys)
        {
            Registered[row] = modifiers;
            // Keys held elsewhere come back as taken; every other key registers.
            return keys.ToDictionary(key => key, key => HeldElsewhere.Contains(key) ? HotKeyRegistration.Taken : HotKeyRegistration.Succeeded);
        }

        public void Unregister(WindowShortcutRow row) => Registered.Remove(row);
    }

    /// <summary>
    /// The desktop's windows and monitors: a 1920x1080 monitor with a 40-pixel taskbar and a 2560x1440 one to its right.
    /// The focused window takes whatever frame it is given.
    /// </summary>
    public sealed class Desk : IForegroundWindows, IMonitorAreas
    {
        /// <summary>
        /// The work area is 40 pixels shorter than the bounds, which leaves room for the taskbar.
        /// </summary>
        public static readonly MonitorArea Left = new(new(0, 0, 1920, 1080), new(0, 0, 1920, 1040), 96);
        /// <summary>
        /// The right monitor starts at x 1920, next to the left one, and runs at 144 DPI.
        /// </summary>
        public static readonly MonitorArea Right = new(new(1920, 0, 2560, 1440), new(1920, 0, 2560, 1400), 144);
        public ForegroundWindow? Window { get; set; } = new(7, new DesktopRect(100, 100, 800, 600), false, false);
        public List<DesktopRect> Frames { get; } = [];

        public ForegroundWindow Focused(out WindowRefusal refusal)
        {
            // The refusal is always NoWindow, even when a window is given.
            refusal = WindowRefusal.NoWindow;
            return Window!;
        }

        public nint MenuTarget() => Window?.Handle ?? 0;
        public ForegroundWindow Read(nint window, out WindowRefusal refusal) => Focused(out refusal);

        public DesktopRect? SetFrame(nint window, DesktopRect frame)
        {
            Frames.Add(frame);
            // The focused window takes any frame asked for, and setting a frame un-maximises it.
            Window = Window! with { Frame = frame, IsMaximised = false };
            return frame;
        }

        public DesktopRect? Restore(nint window) => Window!.Frame;
        public bool Maximise(nint window) => true;
        public IReadOnlyList<MonitorArea> Read() => [Left, Right];
    }

    /// <summary>The windows open on the desktop and the apps that start, for workspaces. A started app opens its window at once.</summary>
    public sealed class WorkspaceDesk : IWorkspaceWindows, IAppLauncher
    {
        public List<OpenWindow> Open { get; } = [];
        public List<WorkspaceScreen> Monitors { get; } = [new(Desk.Left, null, @"\\?\DISPLAY#1", "Built-in"), new(Desk.Right, null, @"\\?\DISPLAY#2", "Dell")];
        public Dictionary<nint, (DesktopRect Frame, bool Maximised)> Placed { get; } = [];
        public List<SavedApp> Launched { get; } = [];
        public IReadOnlyList<OpenWindow> Read() => [.. Open];
        public IReadOnlyList<WorkspaceScreen> Screens() => Monitors;
        public bool Place(nint window, DesktopRect normalFrame, bool maximised) { Placed[window] = (normalFrame, maximised); return true; }
        public void Raise(nint window) { }
        public void MoveToCurrentDesktop(nint ownWindow) { }

        /// <summary>Focusing a window on another virtual desktop switches to that desktop.</summary>
        public bool Focus(nint window)
        {
            // Only a window on another desktop switches; focusing one on the current desktop
            // changes nothing.
            if (Open.Find(open => open.Handle == window) is { IsOnCurrentDesktop: false, Desktop: var desktop })
                for (var index = 0; index < Open.Count; index++) Open[index] = Open[index] with { IsOnCurrentDesktop = Open[index].Desktop == desktop };
            return true;
        }

        public HashSet<string> NotInstalled { get; } = [];

        public bool Launch(SavedApp app)
        {
            // A program marked as not installed fails to launch and opens no window.
            if (NotInstalled.Contains(app.ExeFileName!)) return false;
            Launched.Add(app);
            // Windows are only ever added, so handles of 100 plus the count never repeat.
            Open.Add(new OpenWindow(100 + Open.Count, app, app.Name ?? "", Guid.Empty, true, false, false, new DesktopRect(0, 0, 640, 480)));
            return true;
        }
    }

    /// <summary>Screenshots' Windows ends: capture hot keys, the screen freezer, window chrome, OCR and the PNG writer.</summary>
    public sealed class Stills : ICaptureHotKeys, IScreenFreezer, IChromeWindows, ITextRecognizer, IPictureWriter
    {
        public Dictionary<CaptureAction, CaptureShortcut>? Registered { get; private set; }
        public List<ScreenEntry> Monitors { get; } = [new(1, "Built-in", Desk.Left.Bounds)];
        public HashSet<nint> KeptOut { get; } = [];
        public HashSet<string> Folders { get; } = [];
        public List<(string Folder, string Name)> Written { get; } = [];
        public event Action<CaptureAction>? Pressed;
        public void Press(CaptureAction action) => Pressed?.Invoke(action);

        public IReadOnlyDictionary<CaptureAction, HotKeyRegistration> Register(IReadOnlyDictionary<CaptureAction, CaptureShortcut> shortcuts)
        {
            Registered = new(shortcuts);
            // Every capture shortcut registers.
            return shortcuts.ToDictionary(entry => entry.Key, _ => HotKeyRegistration.Succeeded);
        }

        public void Unregister() => Registered = null;
        public IReadOnlyList<ScreenEntry> Screens() => Monitors;

        public Task<FrozenDesktop> FreezeAsync() => Task.FromResult(new FrozenDesktop(
            [.. Monitors.Select(screen => new FrozenScreen(screen, 1, new StillPicture(screen.Bounds.Width, screen.Bounds.Height, [])))],
            [], new DesktopPoint(10, 10)));

        public void KeepOutOfStills(nint window) => KeptOut.Add(window);
        public void ExcludeFromCaptures(nint window, bool excluded) { if (excluded) KeptOut.Add(window); else KeptOut.Remove(window); }
        public void MakeFrameless(nint window, bool rounded) { }
        public void KeepInactive(nint window) { }
        public void PassClicksThrough(nint window) { }
        public bool BringToFront(nint window) => true;
        public Task<string> RecognizeAsync(StillPicture picture) => Task.FromResult("Quarterly figures");
        ScreenshotFolders IPictureWriter.Folders => new(@"C:\Pictures\Screenshots", @"C:\Desktop", @"C:\Temp\Export");
        public bool FolderExists(string folder) => Folders.Contains(folder);

        public Task<string> WriteNewAsync(StillPicture picture, double scale, string folder, string baseName)
        {
            Written.Add((folder, baseName));
            // The written path is folder, name and ".png"; no name is ever made unique.
            return Task.FromResult(folder + @"\" + baseName + ".png");
        }

        public Task WriteAsync(StillPicture picture, double scale, string path)
        {
            Written.Add((Path.GetDirectoryName(path)!, Path.GetFileNameWithoutExtension(path)));
            return Task.CompletedTask;
        }
    }

    /// <summary>Recording's Windows ends: the area recorder, the exporter, the recording files and the microphones.</summary>
    public sealed class Recorder : IAreaRecorder, IRecordingExporter, IRecordingFiles, IMicrophoneList
    {
        public RecordingRequest? Started { get; private set; }
        public List<string> Steps { get; } = [];
        public HashSet<string> Folders { get; } = [];
        public List<string> Deleted { get; } = [];
        public TimeSpan Length { get; set; } = TimeSpan.FromSeconds(12);
        public event Action<string>? Stopped { add { } remove { } }
        public event Action? Changed { add { } remove { } }
        public bool IsMicrophoneAllowed() => true;
        public Exception? StartFailure { get; set; }
        /// <summary>
        /// The request is kept before failing, so a test sees what was asked even when starting
        /// throws.
        /// </summary>
        public Task StartAsync(RecordingRequest request, CancellationToken cancellation) { Started = request; return StartFailure is null ? Task.CompletedTask : Task.FromException(StartFailure); }
        public void Pause() => Steps.Add("pause");
        public void Resume() => Steps.Add("resume");
        /// <summary>
        /// Stopping needs a started recording; it reports the set length and 1_000_000 bytes.
        /// </summary>
        public Task<RecordingResult> StopAsync() => Task.FromResult(new RecordingResult(Started!.File, Length, new ByteCount(1_000_000), null));

        public Task ExportGifAsync(string source, ClipRange range, string destination, IProgress<double> progress, CancellationToken cancellation)
        {
            Steps.Add($"gif {source} {range.Start.TotalSeconds}-{range.End.TotalSeconds} {destination}");
            return Task.CompletedTask;
        }

        public Task TrimAsync(string source, ClipRange range, string destination, CancellationToken cancellation)
        {
            Steps.Add($"trim {source} {range.Start.TotalSeconds}-{range.End.TotalSeconds} {destination}");
            return Task.CompletedTask;
        }

        public string Scratch(string name) => @"C:\Temp\" + name;
        public bool FolderExists(string folder) => Folders.Contains(folder);
        public string FreePath(string folder, string baseName, string extension) => folder + @"\" + baseName + extension;
        public void Move(string source, string destination) => Steps.Add($"move {source} {destination}");
        public void Copy(string source, string destination) => Steps.Add($"copy {source} {destination}");
        public void Delete(string file) => Deleted.Add(file);
        public void Clear() => Steps.Add("clear");
        public IReadOnlyList<MicrophoneSource> Sources() => [new("mic-1", "Headset")];
    }

    public sealed class Opener : IAddressOpener
    {
        public List<string> Opened { get; } = [];
        public bool Open(string address) { Opened.Add(address); return true; }
    }

    public sealed class Updater : IUpdater
    {
        public List<string> Asked { get; } = [];
        public event Action<UpdateStatus, string>? CheckEnded;
        public void CheckNow() => Asked.Add("check");
        public void InstallNow() => Asked.Add("install");
        public void End(UpdateStatus status, string version) => CheckEnded?.Invoke(status, version);
    }

    /// <summary>The App's pipe to the Host service: what it publishes, takes and hands, and the Host's side of the talk.</summary>
    public sealed class ConsoleHost : IConsoleHost
    {
        public IConsoleHostListener? Listener { get; private set; }
        public List<ConsolePublish> Published { get; } = [];
        public List<ConsoleHand> Handed { get; } = [];
        public IDisposable Attach(IConsoleHostListener listener) { Listener = listener; return new Nothing(); }
        public void Publish(ConsolePublish publish) => Published.Add(publish);
        public void Take(ConsoleTake take) { }
        public Task Hand(ConsoleHand hand) { Handed.Add(hand); return Task.CompletedTask; }
        public void ShutDown() { }
    }

    public sealed class HostService : IHostService
    {
        public HostServiceState State { get; set; } = HostServiceState.Stopped;
        public bool Starts { get; set; } = true;
        /// <summary>
        /// A service that fails to start stays in its earlier state.
        /// </summary>
        public bool Start() { if (Starts) State = HostServiceState.Running; return Starts; }
    }

    /// <summary>The account's backend: it answers unpaid (an expired account) unless the test says otherwise.</summary>
    public sealed class Backend : IAccountBackend
    {
        public static readonly DateTimeOffset Issued = DateTimeOffset.UnixEpoch;
        public static readonly EntitlementSnapshot Unpaid = new(EntitlementState.Expired, null, Issued);
        public static readonly EntitlementSnapshot Licensed = new(EntitlementState.Licensed, null, Issued, Issued);
        public static readonly EntitlementSnapshot Pro = new(EntitlementState.Licensed, null, Issued, Issued, LicenceTier.Pro);

        public bool IsSignedIn { get; set; } = true;
        public EntitlementSnapshot? CachedSnapshot { get; set; } = Unpaid;
        /// <summary>What the account answers the next refresh with.</summary>
        public EntitlementSnapshot Answer { get; set; } = Unpaid;
        public AccountIdentity? Identity => IsSignedIn ? new("anna@example.com", "Anna") : null;
        public List<EntitlementRequest> Refreshes { get; } = [];
        public List<CheckoutProduct> Checkouts { get; } = [];
        public CheckoutOutcome Checkout { get; set; } = new CheckoutOutcome.Opened();
        public ManageOutcome Manage { get; set; } = new ManageOutcome.Opened();

        public Task<CodeRequestOutcome> RequestCodeAsync(string email, CancellationToken cancellation) =>
            Task.FromResult(email.Contains('@') ? new CodeRequestOutcome(null, TimeSpan.FromSeconds(30))
                : new CodeRequestOutcome(new SignInRefusal(SignInFailure.NotAnEmail), TimeSpan.Zero));

        public Task<SignInOutcome> VerifyCodeAsync(string email, string code, CancellationToken cancellation) =>
            Task.FromResult(code == "424242" ? SignIn(false) : new SignInOutcome.Failed(new SignInRefusal(SignInFailure.WrongCode, 2)));

        public Task<SignInOutcome> SignInWithProviderAsync(SignInMethod provider, Action browserAnswered, CancellationToken cancellation)
        {
            browserAnswered();
            return Task.FromResult(SignIn(true));
        }

        private SignInOutcome SignIn(bool isNew)
        {
            IsSignedIn = true;
            // Signing in takes on the next answer as the cached entitlement.
            CachedSnapshot = Answer;
            return new SignInOutcome.SignedIn(Answer, isNew);
        }

        public Task<EntitlementRefresh> RefreshAsync(EntitlementRequest request, CancellationToken cancellation)
        {
            Refreshes.Add(request);
            // Each refresh is recorded, and its answer becomes the cached entitlement.
            CachedSnapshot = Answer;
            return Task.FromResult<EntitlementRefresh>(new EntitlementRefresh.Refreshed(Answer));
        }

        public Task<CheckoutOutcome> OpenCheckoutAsync(CheckoutProduct product, CancellationToken cancellation)
        {
            Checkouts.Add(product);
            return Task.FromResult(Checkout);
        }

        public Task<ManageOutcome> OpenManagePageAsync(CancellationToken cancellation) => Task.FromResult(Manage);

        public void SignOut()
        {
            IsSignedIn = false;
            CachedSnapshot = null;
        }
    }

    /// <summary>
    /// The App joined as Composition joins it: <see cref="ComputerSessions"/> with sound, camera, smart power,
    /// desktop tools, files and smoothness sharing, and the account telling the sessions what it allows. One
    /// display, "Studio", is found over Ethernet (and Wi-Fi when asked). The account holds a licence without
    /// Pro unless the test gives it another answer.
    /// </summary>
    public sealed class Rig
    {
        public static readonly InstallationId Studio = new(Guid.Parse("5f0c3a52-8d1e-4f0b-9a39-1f4b2c6d7e8a"));
        public static readonly LinkInterface Ethernet = new(new LinkInterfaceId("eth0"), LinkKind.Ethernet);
        public static readonly LinkInterface Wifi = new(new LinkInterfaceId("wlan0"), LinkKind.Wifi);

        /// <summary>
        /// A fresh 900 Mbit/s Ethernet measurement, which lets Studio connect on sight.
        /// </summary>
        public static readonly LinkMeasurement Fast = new(LinkKind.Ethernet, BitRate.MegabitsPerSecond(900),
            BitRate.MegabitsPerSecond(940), new DelaySummary(TimeSpan.FromMilliseconds(2), TimeSpan.FromMilliseconds(4),
                TimeSpan.FromMilliseconds(9)), 0, false, TimeSpan.FromSeconds(5), DateTimeOffset.UnixEpoch);

        public static ComputerIdentity Computer { get; } = new(new InstallationId(Guid.Parse("0d6a1c1e-3c2b-4a55-8f35-2b9b8f1f6a10")),
            "Desk PC", "10.0.26100", "1.0", 1);

        public Clock Clock { get; } = new();
        public Settings Settings { get; } = new();
        public SecureStore Secrets { get; } = new();
        public KnownDisplays Known { get; } = new();
        public Analytics Analytics { get; } = new();
        public TestLog Log { get; } = new();
        public Input Input { get; } = new();
        public Engine Engine { get; } = new();
        public Discovery Discovery { get; } = new();
        public Links Links { get; } = new() { Current = new LinkFactsSnapshot([Ethernet, Wifi]) };
        public Volume Volume { get; } = new();
        public Cameras Cameras { get; } = new();
        public FilesChannels FilesChannels { get; } = new();
        public Roots Roots { get; } = new();
        public Capture DesktopInput { get; } = new();
        public Sounds Sounds { get; } = new();
        public HostService Host { get; } = new();
        public Sharing Sharing { get; } = new();
        /// <summary>
        /// The account starts licensed, without Pro.
        /// </summary>
        public Backend Backend { get; } = new() { Answer = Backend.Licensed, CachedSnapshot = Backend.Licensed };
        public ComputerStatusBoard Board { get; } = new();
        public ComputerPorts Ports { get; }
        public ComputerSound Sound { get; }
        public ComputerCamera Camera { get; }
        public ComputerFiles Files { get; }
        public ComputerDesktop Desktop { get; }
        public SmartPower Power { get; }
        public WindowKeys WindowKeys { get; } = new();
        public Desk Desk { get; } = new();
        public WindowFeatures Windows { get; }
        public WindowKeys WorkspaceKeys { get; } = new();
        public WorkspaceDesk WorkspaceDesk { get; } = new();
        public WorkspaceFeatures Workspaces { get; }
        public Stills Stills { get; } = new();
        public ScreenshotFeature Screenshots { get; }
        public ComputerSessions Sessions { get; }
        public AccountUseCases Account { get; private set; } = null!;

        /// <param name="measured">Whether Studio is known with a fresh Ethernet measurement, so it connects on sight.</param>
        /// <param name="console">The pipe to the Host service, when the test has one.</param>
        public Rig(bool measured = true, IConsoleHost? console = null)
        {
            // Saved before anything is built, so Studio is already known when the sessions first
            // read the store.
            if (measured) Known.Save(new KnownDisplay(Studio, "Studio", false, [Fast]));
            // Messages the display sends are stamped with the rig's clock.
            Engine.Clock = Clock;
            // One engine object serves every engine and driver port, so what one port does shows
            // in the others.
            Ports = new ComputerPorts(Clock, Engine, Engine, Engine, Engine, Engine, Engine, Discovery, Links, Settings,
                Secrets, Known, Analytics, Log, Input, Engine, Null<IProcessUsage>(), ConsoleHost: console, ScreenWaker: Sounds,
                HostService: Host);
            Sound = new ComputerSound(Ports, Engine, Volume);
            Camera = new ComputerCamera(Ports, Engine, Cameras);
            Files = new ComputerFiles(Ports, FilesChannels, Roots, Board, Computer.Name);
            Desktop = new ComputerDesktop(Ports, DesktopInput, Sounds);
            Power = new SmartPower(Ports, Sounds, Board, Computer.Installation);
            Sessions = new ComputerSessions(Ports, Computer, Board, Sound, Camera, Power, Desktop, Files,
                new SmoothnessSharingService(Sharing, Sharing, Computer, Settings, Analytics, Log));
            Windows = new WindowFeatures(new WindowControlPorts(WindowKeys, Desk, Desk, Sounds, Settings, Clock, Analytics, Log),
                Board, Desktop);
            Workspaces = new WorkspaceFeatures(new WorkspacePorts(WorkspaceKeys, WorkspaceDesk, WorkspaceDesk, Sessions.DisplayOn,
                Sounds, Settings, Clock, Analytics, Log), Board);
            Screenshots = new ScreenshotFeature(new ScreenshotPorts(Stills, Stills, Stills, Stills, Stills, Null<IPointerCursors>(),
                Null<IEscapeKey>(), Sessions.DisplayScreens, Settings, Clock, Analytics, Log), Board);
        }

        /// <summary>Starts what Composition starts, and the console is seen unlocked.</summary>
        public Rig Start()
        {
            // The account is made here, not in the constructor, so Pro only works after Start.
            Account = new AccountUseCases(Backend, Secrets, Settings, Clock, Analytics, Log, Board, Sessions.AccountChanged);
            Sound.Start();
            Files.Start();
            Power.Start();
            Windows.Start();
            Workspaces.Start();
            Screenshots.Start();
            // The graphics cards are launched before the sessions start, so the first monitor goes
            // on the chosen card.
            Sessions.GraphicsCards.Launch();
            Sessions.Start();
            Sessions.CheckHost();
            // The console is unlocked and held by session 1, which lets the sessions connect.
            Sessions.ConsoleChanged(new ConsoleState(false, false, false, 1));
            return this;
        }

        /// <summary>The account now answers with Pro.</summary>
        public Rig Pro()
        {
            Backend.Answer = Backend.Pro;
            // The refresh is waited on, so the sessions know about Pro before the next step.
            Account.RefreshAsync(CancellationToken.None).Wait();
            return this;
        }

        public DiscoveredDisplay Seen(string? deviceKind = null, bool overWifi = false) => new(Studio, "Studio", 3, deviceKind,
            [new DisplayEndpoint(Ethernet.Id, new IPEndPoint(IPAddress.Parse("fe80::2"), 47000)),
                .. overWifi ? [new DisplayEndpoint(Wifi.Id, new IPEndPoint(IPAddress.Parse("fe80::3"), 47001))] : Array.Empty<DisplayEndpoint>()]);

        public void Find(string? deviceKind = null, bool overWifi = false) => Discovery.Listener!.DisplaysChanged([Seen(deviceKind, overWifi)]);

        /// <summary>The formats Studio greets with.</summary>
        public FormatOffer[] Offers { get; set; } = [new FormatOffer("hevc", "bgra", HardwareDecode: true)];

        public DisplayGreeting Greeting(string link, params string[] features) => new(Studio.Value.ToString(), "Studio", "Mac15,3",
            "14.5", "1.4", 140, 3, 1, link, new Panel(2560, 1600, 1280, 800, 2000, 60, true, 0),
            new Surface(2560, 1600, 1280, 800), Offers, OfferedFeatures: features);

        /// <summary>The latest dial answers and the display greets with the given features.</summary>
        public void Answer(params string[] features) => Answer(false, 1, features);

        /// <summary>The latest dial answers, sealed or not under the display's key <paramref name="key"/>, and the display greets.</summary>
        public void Answer(bool sealedDial, byte key, params string[] features)
        {
            // A sealed dial names Studio as the peer; an open one names none. Either way the
            // display shows the given key.
            Engine.Listener.Opened(new ControlOpened(sealedDial, sealedDial ? Studio : null, Key(key)));
            // The display names the link the dial reached it over.
            Engine.Say(Greeting(Engine.Dials[^1].Dial.IPv6.Port == 47001 ? "wifi" : "ethernet", features));
        }

        /// <summary>
        /// Every byte of the key is the given value, so Key(1) and Key(2) differ.
        /// </summary>
        public static ConnectionIdentity Key(byte key) => new(Enumerable.Repeat(key, ConnectionIdentity.Length).ToArray());

        /// <summary>The display accepts the picture last announced, which makes the session stream.</summary>
        public void Accept() => Engine.Say(new FrameAccepted(Engine.SentOf<StreamAnnouncement>().Last().Generation, 0));

        /// <summary>Finds Studio, answers its dial and accepts its picture.</summary>
        public Rig Stream(params string[] features)
        {
            Find();
            Answer(features);
            Accept();
            return this;
        }

        public void MeasureLink(double megabits = 900, int stallEvery = 0, string outcome = "completed") =>
            Engine.AnswerSpeedTests(Clock, megabits, stallEvery, outcome);

        /// <summary>Seconds of picture: the engine counts 60 frames a second and the display reports them.</summary>
        public void Play(int seconds)
        {
            for (var second = 0; second < seconds; second++)
            {
                // Frame counts add up over the whole test, so each second's statistics include
                // every earlier second.
                frames += 60;
                Engine.Statistics = Counted(frames);
                // Each report covers the second just played, with its 60 frames.
                Engine.Say(new StatisticsReport(Window: 1_000_000, Frames: 60));
                Clock.Advance(TimeSpan.FromSeconds(1));
            }
        }

        private long frames;

        public static StreamStatistics Counted(long frames) => new(frames, frames, 0, 0, 0, frames * 100_000, TimeSpan.FromSeconds(1),
            TimeSpan.FromMilliseconds(8), TimeSpan.FromMilliseconds(12), TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(4), TimeSpan.FromMilliseconds(6));

        /// <summary>
        /// Throws unless Studio has exactly one row on the board.
        /// </summary>
        public DisplayStatus Row => Board.Current.Displays.Single(row => row.Id == Studio);
        /// <summary>
        /// Null while the session is anything other than idle.
        /// </summary>
        public IdleReason? Idle => (Row.Session.Phase as ComputerSessionPhase.Idle)?.Reason;
        /// <summary>
        /// Throws unless exactly one stream is running.
        /// </summary>
        public StreamConfig Picture => Engine.Streams.Values.Single();
    }
}
