using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

/// <summary>Finding displays: what discovery reports reaches <see cref="ComputerStatusBoard"/> through
/// <see cref="ComputerSessions"/>, with every port faked.</summary>
public sealed class DisplayDiscoveryTests
{
    /// <summary>
    /// The same id as Rig.Studio, so the tests agree on which display is meant.
    /// </summary>
    private static readonly InstallationId Tablet = new(Guid.Parse("5f0c3a52-8d1e-4f0b-9a39-1f4b2c6d7e8a"));

    /// <summary>
    /// Discovery alone never connects: a found display is only listed as nearby until the person
    /// connects it.
    /// </summary>
    [Fact]
    public void A_display_discovery_finds_shows_as_nearby_and_goes_when_it_is_lost()
    {
        var discovery = new Fakes.Discovery();
        var board = new ComputerStatusBoard();
        var sessions = new ComputerSessions(Ports(discovery),
            new ComputerIdentity(new InstallationId(Guid.NewGuid()), "PC", "10.0.26100", "1.0", 1), board);

        sessions.Start();
        // Greeting with the device kind "iPad" is what makes the board mark it as a touch display.
        discovery.Listener!.DisplaysChanged([new DiscoveredDisplay(Tablet, "Anna's iPad", 3, "iPad", [])]);

        var nearby = Assert.Single(board.Current.Nearby);
        Assert.Equal((Tablet, "Anna's iPad", true), (nearby.Id, nearby.Name, nearby.IsTouchDisplay));
        // Being found adds no display row; rows appear only for displays the sessions connect or
        // remember.
        Assert.Empty(board.Current.Displays);

        // An empty list means every display is gone, so the nearby list empties rather than
        // keeping the last one seen.
        discovery.Listener.DisplaysChanged([]);

        Assert.Empty(board.Current.Nearby);
    }

    /// <summary>
    /// Only discovery, the clock, the stores and the links carry state here; every other port
    /// answers its defaults.
    /// </summary>
    private static ComputerPorts Ports(IDisplayDiscovery discovery) => new(
        new Fakes.Clock(), Fakes.Null<IDisplayConnections>(), Fakes.Null<IPictureStreams>(), Fakes.Null<ISpeedTestSender>(),
        Fakes.Null<IVirtualMonitors>(), Fakes.Null<ICursorWatch>(), Fakes.Null<IEncoderCapabilities>(), discovery, new Fakes.Links(),
        new Fakes.Settings(), new Fakes.SecureStore(), new Fakes.KnownDisplays(), Fakes.Null<IAnalyticsRecorder>(), Fakes.Null<ILog>(),
        Fakes.Null<IInputPoster>(), Fakes.Null<IDesktopLayout>(), Fakes.Null<IProcessUsage>());
}
