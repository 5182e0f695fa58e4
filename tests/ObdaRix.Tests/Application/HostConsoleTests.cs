using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

/// <summary>Job 49, the sign-in screen on the displays: the Host draws the console only while the record's entitlement allows it.</summary>
public sealed class HostConsoleTests
{
    private const string Owner = "S-1-5-21-1000";
    private static readonly DateTimeOffset Now = DateTimeOffset.UnixEpoch;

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
    public void The_Host_shows_a_locked_console_only_with_an_entitlement_that_allows_it(EntitlementSnapshot? verified, bool shows)
    {
        var record = new ConsoleRecord(Owner, new InstallationId(Guid.NewGuid()), [], null, new SignedEntitlement("token"));
        var streamsMade = 0;
        var starter = new Starter();
        var console = new HostConsole(Fakes.Null<IConsoleClients>(), new Sessions(), new Records(record), new Verifier(verified),
            starter, Fakes.Null<IRestartSignal>(), _ => { streamsMade++; return Fakes.Null<IConsoleStreams>(); },
            new ComputerStatusBoard(), new ConsoleTally(), new Fakes.Clock(), Fakes.Null<ILog>());

        console.Start();

        Assert.Equal(shows ? 1 : 0, streamsMade);
        Assert.Equal(shows, starter.Started);
    }

    private sealed class Sessions : IConsoleSessions
    {
        public IDisposable Watch(Action<ConsoleState> changed)
        {
            changed(new ConsoleState(true, false, false, 1, new ConsoleUser(Owner, new MonotonicInstant(0))));
            return new Fakes.Nothing();
        }
    }

    private sealed class Records(ConsoleRecord record) : IConsoleRecords
    {
        public ConsoleRecord? Load() => record;
        public bool Save(ConsoleRecord saved) => true;
    }

    private sealed class Verifier(EntitlementSnapshot? snapshot) : IEntitlementVerifier
    {
        public EntitlementSnapshot? Verify(SignedEntitlement signed) => snapshot;
    }

    private sealed class Starter : IConsoleAppStarter
    {
        public bool Started { get; private set; }
        public void Start() => Started = true;
    }
}
