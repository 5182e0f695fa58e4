using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Tests.Application;

/// <summary>Jobs 48-52, the Host service: it draws the sign-in screen on the record's displays while the record's
/// entitlement allows it, through <see cref="HostConsole"/> and its own <see cref="ComputerSessions"/>.</summary>
public sealed class HostConsoleTests
{
    /// <summary>
    /// The owner is a Windows account SID; the same value is the signing-in user in SignInScreen,
    /// so the console on screen belongs to the record's owner.
    /// </summary>
    private const string Owner = "S-1-5-21-1000";
    private static readonly DateTimeOffset Now = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// A Licensed snapshot with tier Pro and an unexpired Trial both show the console. An Expired
    /// one does not, nor does a Licensed one built without a tier, nor a token that fails to verify
    /// (null).
    /// </summary>
    public static TheoryData<EntitlementSnapshot?, bool> Entitlements => new()
    {
        { new(EntitlementState.Licensed, null, Now, Now, LicenceTier.Pro), true },
        { new(EntitlementState.Trial, Now + TimeSpan.FromDays(3), Now), true },
        { new(EntitlementState.Expired, null, Now), false },
        { new(EntitlementState.Licensed, null, Now), false },
        { null, false },
    };

    [Theory]
    [MemberData(nameof(Entitlements))]
    public void And_51_the_Host_shows_a_locked_console_only_with_an_entitlement_that_allows_it(EntitlementSnapshot? verified, bool shows)
    {
        var record = new ConsoleRecord(Owner, new InstallationId(Guid.NewGuid()), [], null, new SignedEntitlement("token"));
        // Counts calls of the stream factory: exactly one when the entitlement allows the console,
        // none otherwise.
        var streamsMade = 0;
        var starter = new Starter();
        var console = new HostConsole(Null<IConsoleClients>(), new Sessions(SignInScreen), new Records(record), new Verifier(verified),
            starter, Null<IRestartSignal>(), _ => { streamsMade++; return Null<IConsoleStreams>(); },
            new ComputerStatusBoard(), new ConsoleTally(), new Clock(), Null<ILog>());

        console.Start();

        // The stream factory and the console app starter must follow the entitlement together;
        // neither runs without the other.
        Assert.Equal(shows ? 1 : 0, streamsMade);
        Assert.Equal(shows, starter.Started);
    }

    /// <summary>The console at Windows' sign-in screen: locked, in session 1, with a user signing in.</summary>
    private static readonly ConsoleState SignInScreen = new(true, false, false, 1, new ConsoleUser(Owner, new MonotonicInstant(0)));

    /// <summary>
    /// The Host as its Composition joins it: each console record gets its own <see cref="ComputerSessions"/> over the
    /// record's stores, with no desktop layout, and the record holds Studio, a pinned iPad on Ethernet.
    /// </summary>
    private sealed class Host
    {
        public Rig Rig { get; } = new(measured: false);
        public HostConsole Console { get; }

        public Host()
        {
            var studio = new ConsoleDisplay(Rig.Studio, "Studio", "iPad", [Rig.Fast], new Dictionary<LinkKind, QualityLevel>(), 0,
                Rig.Key(1).ToBase64(), false, true);
            var record = new ConsoleRecord(Owner, Rig.Computer.Installation, [studio], null, new SignedEntitlement("token"));
            var tally = new ConsoleTally();
            Console = new HostConsole(Null<IConsoleClients>(), new Sessions(SignInScreen), new Records(record),
                new Verifier(Backend.Pro), new Starter(), Null<IRestartSignal>(), Streams, Rig.Board, tally, Rig.Clock, Rig.Log);

            // Each shown record gets a fresh ComputerSessions whose known-display stores read and
            // write that record, built with inHost: true.
            IConsoleStreams Streams(ConsoleRecord shown)
            {
                var stores = new ConsoleRecordStores(shown);
                var ports = new ComputerPorts(Rig.Clock, Rig.Engine, Rig.Engine, Rig.Engine, Rig.Engine, Rig.Engine, Rig.Engine,
                    Rig.Discovery, Rig.Links, stores, stores, stores, tally, Rig.Log, Rig.Input, null!, Null<IProcessUsage>(),
                    ConsoleBounds: Rig.Engine, ScreenWaker: Rig.Sounds);
                var sessions = new ComputerSessions(ports, Rig.Computer, Rig.Board, inHost: true);
                sessions.GraphicsCards.Launch();
                return sessions;
            }
        }

        /// <summary>The Host starts and Studio, in sight, answers sealed under its pinned key and shows the picture.</summary>
        public Host Show()
        {
            Console.Start();
            Rig.Find("iPad");
            Rig.Answer(true, 1, "touch");
            Rig.Accept();
            return this;
        }
    }

    [Fact]
    public void A_touch_on_the_sign_in_screen_reaches_the_secure_desktop()
    {
        var host = new Host().Show();

        // A press at 500_000 on both axes lands at the middle of the picture's monitor, offset by
        // its left edge. For example, a 2560-wide monitor at Left 1920 gives X 3200.
        host.Rig.Engine.Say(new PointerEvents([new PointerSample("press", "primary", 500_000, 500_000, 0)]));

        // Single also checks that the Host dialled exactly once, and that the dial is sealed under
        // SealMode.All.
        Assert.Equal(SealMode.All, host.Rig.Engine.Dials.Single().Dial.Seal);
        var monitor = host.Rig.Engine.Bounds(host.Rig.Picture.Output)!.Value;
        var press = Assert.Single(host.Rig.Input.Pointers);
        Assert.Equal((monitor.Left + monitor.Width / 2, monitor.Height / 2), (press.X, press.Y));
    }

    [Fact]
    public void The_Host_tells_its_displays_of_a_wake_and_says_goodbye_when_the_service_stops_for_an_update()
    {
        var host = new Host().Show();

        host.Console.SystemDidWake();
        // Quitting for an update sends the reason "update" and leaves no monitor behind.
        host.Console.Quit(forUpdate: true).Wait();

        Assert.Single(host.Rig.Engine.SentOf<WakeNotice>());
        Assert.Equal("update", host.Rig.Engine.SentOf<GoodbyeNotice>().Single().Reason);
        Assert.Empty(host.Rig.Engine.Monitors);
    }

    /// <summary>
    /// Reports the state once, synchronously, inside Watch and never again; disposing the returned
    /// handle does nothing.
    /// </summary>
    private sealed class Sessions(ConsoleState state) : IConsoleSessions
    {
        public IDisposable Watch(Action<ConsoleState> changed)
        {
            changed(state);
            return new Nothing();
        }
    }

    private sealed class Records(ConsoleRecord record) : IConsoleRecords
    {
        public ConsoleRecord? Load() => record;
        /// <summary>
        /// Always reports success and keeps nothing.
        /// </summary>
        public bool Save(ConsoleRecord saved) => true;
    }

    private sealed class Verifier(EntitlementSnapshot? snapshot) : IEntitlementVerifier
    {
        /// <summary>
        /// Ignores the token; a null snapshot stands for an entitlement that fails verification.
        /// </summary>
        public EntitlementSnapshot? Verify(SignedEntitlement signed) => snapshot;
    }

    private sealed class Starter : IConsoleAppStarter
    {
        public bool Started { get; private set; }
        public void Start() => Started = true;
    }
}
