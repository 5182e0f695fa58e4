using System.Net;
using System.Reflection;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Tests.Application;

/// <summary>Stand-ins for the Application's ports: the ones that end in Windows, a device, the engine or the backend.</summary>
internal static class Fakes
{
    /// <summary>A port whose members do nothing and answer the default.</summary>
    public static T Null<T>() where T : class => DispatchProxy.Create<T, NullPort>();

    public class NullPort : DispatchProxy
    {
        protected override object? Invoke(MethodInfo? method, object?[]? args) =>
            method is { ReturnType: { IsValueType: true } type } && type != typeof(void) ? Activator.CreateInstance(type)
            : method?.ReturnType == typeof(Task) ? Task.CompletedTask : null;
    }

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
        private readonly List<(TimeSpan At, long Order, Action Action, Nothing Handle)> timers = [];
        private long order;
        public TimeSpan Elapsed { get; private set; }
        public MonotonicInstant Now => new(Elapsed.Ticks * 100);
        public DateTimeOffset WallNow => DateTimeOffset.UnixEpoch + Elapsed;

        public IDisposable Schedule(TimeSpan delay, Action action)
        {
            var handle = new Nothing();
            timers.Add((Elapsed + delay, order++, action, handle));
            return handle;
        }

        public void Queue(IThreadPoolWorkItem work) => work.Execute();

        public void Advance(TimeSpan by)
        {
            var until = Elapsed + by;
            while (timers.Where(timer => timer.At <= until).OrderBy(timer => (timer.At, timer.Order)).FirstOrDefault() is { Action: not null } next)
            {
                timers.Remove(next);
                Elapsed = next.At;
                if (!next.Handle.IsDisposed) next.Action();
            }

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
        public T Read<T>(SettingKey<T> key) => Values.TryGetValue(key.Name, out var value) ? (T)value! : key.Default;
        public void Write<T>(SettingKey<T> key, T value) => Values[key.Name] = value;
        public void Remove(Func<string, bool> covers) { foreach (var name in Values.Keys.Where(covers).ToList()) Values.Remove(name); }
    }

    public sealed class SecureStore : ISecureStore
    {
        public Dictionary<string, byte[]> Values { get; } = [];
        public SecureRead Read(string name) => Values.TryGetValue(name, out var value) ? SecureRead.Found(value) : SecureRead.Absent;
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
        public List<SharedSmoothnessResult> Shared { get; } = [];
        public string Model() => "Surface Laptop 7";

        public Task<SmoothnessShareFailure?> ShareAsync(SharedSmoothnessResult result, CancellationToken cancellation)
        {
            Shared.Add(result);
            return Task.FromResult<SmoothnessShareFailure?>(null);
        }
    }

    public sealed class Log : ILog
    {
        public List<string> Lines { get; } = [];
        public void Write(LogLevel level, string category, string message) => Lines.Add($"{level} {category}: {message}");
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
        public static readonly GpuAdapter Gpu = new(0x1234);
        private uint next = 1;
        public List<(SessionDial Dial, IConnectionListener Listener, EngineSession Session)> Dials { get; } = [];
        public List<(EngineSession Session, object Message)> Sent { get; } = [];
        public HashSet<EngineSession> Closed { get; } = [];
        public Dictionary<EngineStream, StreamConfig> Streams { get; } = [];
        private readonly Dictionary<EngineStream, EngineSession> streamSessions = [];
        public Dictionary<EngineStream, bool> Held { get; } = [];
        public List<(EngineSession Session, SpeedTestPlan Plan)> SpeedTests { get; } = [];
        public Dictionary<VirtualMonitorId, (MonitorRequest Request, PixelSize Size)> Monitors { get; } = [];
        public Dictionary<EngineMedia, (MediaChannel Channel, InstallationId Display)> Media { get; } = [];
        public Dictionary<EngineMedia, SoundLevel> SoundLevels { get; } = [];
        public StreamStatistics Statistics { get; set; } = null!;

        public Clock? Clock { get; set; }
        public IConnectionListener Listener => Dials[^1].Listener;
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
            foreach (var stream in streamSessions.Where(riding => riding.Value == session).Select(riding => riding.Key).ToList())
                Stop(stream);
        }

        public bool Send(EngineSession session, ushort kind, ReadOnlySpan<byte> body)
        {
            Sent.Add((session, (object)((ParsedControl.Decoded)ControlMessages.Parse(kind, body, false)).Message));
            return true;
        }

        public bool HasQueued(EngineSession session, Action drained) => false;

        /// <summary>The display says something on the latest connection.</summary>
        public void Say(IControlMessage message) =>
            Listener.Received(ControlMessages.KindOf(message), ControlMessages.Serialize(message), At);

        /// <summary>
        /// The display's half of a speed test over a link of <paramref name="megabits"/>: it echoes every clock
        /// probe and reports every burst phase, while time passes, until nothing is left to answer for 1.5 s.
        /// </summary>
        public void AnswerSpeedTests(Clock clock, double megabits)
        {
            var answered = 0;
            var phases = 0;
            for (var idle = 0; idle < 300; idle++)
            {
                if (SentOf<TimeProbe>().Count() > answered || SpeedTests.Count > phases) idle = 0;
                foreach (var probe in SentOf<TimeProbe>().Skip(answered).ToList())
                {
                    answered++;
                    Say(new TimeReply(probe.Probe, probe.Sent, probe.Sent, probe.Sent));
                }

                foreach (var (session, plan) in SpeedTests.Skip(phases).ToList())
                {
                    phases++;
                    var burst = (long)(plan.BurstBytes * 8 / (megabits * 1e6) * 1e9);
                    var starts = Enumerable.Range(0, plan.Bursts)
                        .Select(index => At + TimeSpan.FromTicks(index * Math.Max(burst, (long)plan.Spacing.TotalNanoseconds) / 100)).ToList();
                    var listener = Dials.Single(dial => dial.Session == session).Listener;
                    listener.SpeedTestSent(new SpeedTestSent(plan.Test, SpeedTestSendOutcome.Sent, starts));
                    var report = new SpeedTestReport(plan.Test, "completed",
                        [.. starts.Select((start, index) => new long[] { index, start.Nanoseconds + 1_000_000, start.Nanoseconds + 1_000_000 + burst })]);
                    listener.Received(SpeedTestReport.Kind, ControlMessages.Serialize(report), At);
                }

                clock.Advance(TimeSpan.FromMilliseconds(5));
            }
        }

        public EngineStream? Start(EngineSession session, StreamConfig config, out bool sessionClosed)
        {
            sessionClosed = false;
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
        public void Hold(EngineStream stream, bool held) => Held[stream] = held;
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
            Monitors[id] = (request, request.Modes[0].Size);
            return new VirtualMonitor(id, new MonitorOutput(Gpu, id.Value));
        }

        public bool Prefer(VirtualMonitorId monitor, MonitorMode mode)
        {
            Monitors[monitor] = Monitors[monitor] with { Size = mode.Size };
            return true;
        }

        public void Remove(VirtualMonitorId monitor) => Monitors.Remove(monitor);
        public int? Connector(InstallationId display) => Monitors.Values.Any(added => added.Request.Display == display) ? 0 : null;
        public List<InstallationId> ForgottenConnectors { get; } = [];
        public void ForgetConnector(InstallationId display) => ForgottenConnectors.Add(display);
        public IReadOnlyList<VirtualMonitor> Current => [.. Monitors.Keys.Select(id => new VirtualMonitor(id, new MonitorOutput(Gpu, id.Value)))];
        public GpuAdapter? RenderAdapter => Gpu;
        public bool RenderOn(GpuAdapter adapter) => true;
        public event Action? MonitorsLost;
        public void LoseMonitors() => MonitorsLost?.Invoke();

        public IReadOnlyList<Gpu> Gpus() => [new(Gpu, "Test GPU", "PCI\\VEN_1234")];
        public EncoderCapabilities Query() => new(new PixelSize(4096, 4096), new PixelSize(4096, 4096), Gpu);
        public EncoderCapabilities Query(GpuAdapter preferred) => Query();
        public EncoderCapabilities QueryOnly(GpuAdapter adapter, bool onDesktop) => Query();
        public TileEncoderProbeAnswer ProbeTiles() => new TileEncoderProbeAnswer.Unsupported();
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
        public void SetSoundLevel(EngineMedia media, SoundLevel level) => SoundLevels[media] = level;
        public void SetCameraClockOffset(EngineMedia media, long displayToComputerNanoseconds) { }
        public void Close(EngineMedia media) => Media.Remove(media);
    }

    /// <summary>
    /// The App's display side joined as the program joins it: <see cref="ComputerSessions"/> over real
    /// Application classes, with one display ("Studio") that discovery finds over Ethernet.
    /// </summary>
    public sealed class Rig
    {
        public static readonly InstallationId Studio = new(Guid.Parse("5f0c3a52-8d1e-4f0b-9a39-1f4b2c6d7e8a"));
        public static readonly LinkInterface Ethernet = new(new LinkInterfaceId("eth0"), LinkKind.Ethernet);

        public static readonly LinkMeasurement Fast = new(LinkKind.Ethernet, BitRate.MegabitsPerSecond(900),
            BitRate.MegabitsPerSecond(940), new DelaySummary(TimeSpan.FromMilliseconds(2), TimeSpan.FromMilliseconds(4),
                TimeSpan.FromMilliseconds(9)), 0, false, TimeSpan.FromSeconds(5), DateTimeOffset.UnixEpoch);

        public Clock Clock { get; } = new();
        public Settings Settings { get; } = new();
        public SecureStore Secrets { get; } = new();
        public KnownDisplays Known { get; } = new();
        public Analytics Analytics { get; } = new();
        public Log Log { get; } = new();
        public Input Input { get; } = new();
        public Engine Engine { get; } = new();
        public Discovery Discovery { get; } = new();
        public Links Links { get; } = new() { Current = new LinkFactsSnapshot([Ethernet, Wifi]) };

        public void MeasureLink(double megabits = 900) => Engine.AnswerSpeedTests(Clock, megabits);
        public ComputerStatusBoard Board { get; } = new();
        public ComputerPorts Ports { get; }
        public ComputerSessions Sessions { get; private set; } = null!;

        /// <param name="measured">Whether Studio is known with a fresh Ethernet measurement, so it connects on sight.</param>
        public Rig(bool measured = true, Func<ComputerPorts, ComputerPorts>? adjust = null)
        {
            if (measured) Known.Save(new KnownDisplay(Studio, "Studio", false, [Fast]));
            Engine.Clock = Clock;
            Ports = new ComputerPorts(Clock, Engine, Engine, Engine, Engine, Engine, Engine, Discovery, Links, Settings,
                Secrets, Known, Analytics, Log, Input, Engine, Null<IProcessUsage>());
            if (adjust is not null) Ports = adjust(Ports);
        }

        /// <summary>Builds the sessions with the given parts, as Composition does, and starts them.</summary>
        public Rig Start(ComputerSound? sound = null, ComputerCamera? camera = null, SmartPower? power = null,
            ComputerDesktop? desktop = null, ComputerFiles? files = null, SmoothnessSharingService? sharing = null)
        {
            Sessions = new ComputerSessions(Ports, Computer, Board, sound, camera, power, desktop, files, sharing);
            Sessions.Start();
            // The first lock-state observation, as the program's console notifications make it.
            Sessions.ConsoleChanged(new ConsoleState(false, false, false, 1));
            return this;
        }

        public static ComputerIdentity Computer { get; } = new(new InstallationId(Guid.Parse("0d6a1c1e-3c2b-4a55-8f35-2b9b8f1f6a10")),
            "Desk PC", "10.0.26100", "1.0", 1);

        public static readonly LinkInterface Wifi = new(new LinkInterfaceId("wlan0"), LinkKind.Wifi);

        public DiscoveredDisplay Seen(string? deviceKind = null, bool overWifi = false) => new(Studio, "Studio", 3, deviceKind,
            [new DisplayEndpoint(Ethernet.Id, new IPEndPoint(IPAddress.Parse("fe80::2"), 47000)),
                .. overWifi ? [new DisplayEndpoint(Wifi.Id, new IPEndPoint(IPAddress.Parse("fe80::3"), 47001))] : Array.Empty<DisplayEndpoint>()]);

        public void Find(string? deviceKind = null, bool overWifi = false) => Discovery.Listener!.DisplaysChanged([Seen(deviceKind, overWifi)]);

        /// <summary>Seconds of picture: the engine counts 60 frames a second and the display reports them.</summary>
        public void Play(int seconds)
        {
            for (var second = 0; second < seconds; second++)
            {
                frames += 60;
                Engine.Statistics = Counted(frames);
                Engine.Say(new StatisticsReport(Window: 1_000_000, Frames: 60));
                Clock.Advance(TimeSpan.FromSeconds(1));
            }
        }

        private long frames;

        public static StreamStatistics Counted(long frames) => new(frames, frames, 0, 0, 0, frames * 100_000, TimeSpan.FromSeconds(1),
            TimeSpan.FromMilliseconds(8), TimeSpan.FromMilliseconds(12), TimeSpan.Zero, TimeSpan.Zero, TimeSpan.FromMilliseconds(4), TimeSpan.FromMilliseconds(6));

        public static DisplayGreeting Greeting(string link, params string[] features) => new(Studio.Value.ToString(), "Studio", "Mac15,3",
            "14.5", "1.4", 140, 3, 1, link, new Panel(2560, 1600, 1280, 800, 2000, 60, true, 0),
            new Surface(2560, 1600, 1280, 800), [new FormatOffer("hevc", "bgra", HardwareDecode: true)],
            OfferedFeatures: features);

        /// <summary>The latest dial answers and the display greets with the given features.</summary>
        public void Answer(params string[] features) => Answer(false, 1, features);

        /// <summary>The latest dial answers, sealed or not under the display's key <paramref name="key"/>, and the display greets.</summary>
        public void Answer(bool sealedDial, byte key, params string[] features)
        {
            Engine.Listener.Opened(new ControlOpened(sealedDial, sealedDial ? Studio : null, Key(key)));
            // The display names the link the dial reached it over.
            Engine.Say(Greeting(Engine.Dials[^1].Dial.IPv6.Port == 47001 ? "wifi" : "ethernet", features));
        }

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

        public DisplayStatus Row => Board.Current.Displays.Single(row => row.Id == Studio);
        public StreamConfig Picture => Engine.Streams.Values.Single();
    }
}
