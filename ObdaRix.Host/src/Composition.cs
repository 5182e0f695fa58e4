using System.Net;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Account;
using ObdaRix.Infrastructure.Discovery;
using ObdaRix.Infrastructure.Driver;
using ObdaRix.Infrastructure.Engine;
using ObdaRix.Infrastructure.Input;
using ObdaRix.Infrastructure.Platform;

namespace ObdaRix.Host;

// The Host's wiring of its non-UI adapters — pipe clients and sessions, the
// store, discovery, every session's Computer and its ports' engine adapters,
// the driver's monitors, the input write and the secure-input duties —
// disposed as one class so the process owns one instance, and so `Program`
// shows the launch and the service loop rather than the dependency graph.
internal sealed class Composition : IDisposable
{
    /// <summary>
    /// Caps how long stopping waits for every console quit; past it the service still ends and only
    /// a warning is logged.
    /// </summary>
    private static readonly TimeSpan GoodbyeLimit = TimeSpan.FromSeconds(10);

    private readonly ILog log;
    private readonly EngineHost engine;
    private readonly EngineEncoderCapabilities encoders;
    private readonly WindowsDisplayDiscovery discovery;
    private readonly InputPoster input;
    private readonly KeyInjector keys;
    private readonly ConsoleTextFocusWatch textFocus;
    private readonly ServiceControlLoop service;
    // The in-process console: pipe clients → pipe sessions → record store →
    // sessions + forgetting, driving the sessions below through the adapters.
    private readonly HostConsole console;

    public Composition(string data, ILog log)
    {
        this.log = log;
        engine = new EngineHost(log, CaptureSource.KernelDisplayThread);
        // The render adapter is read through a lambda on each use, so a driver whose adapter
        // changes after start is still followed.
        encoders = new EngineEncoderCapabilities(engine, () => driver.RenderAdapter, log);
        input = new InputPoster(secureInput, clock);
        keys = new KeyInjector(secureInput);
        textFocus = new ConsoleTextFocusWatch(secureInput);
        discovery = new WindowsDisplayDiscovery(links, log);
        service = new ServiceControlLoop("ObdaRixHost", EngineHost.ReadConsole, clock, log);
        console = new HostConsole(new HostPipeServer(log), service,
            new ConsoleRecordStore(Path.Combine(data, "Console", "record.json"), log),
            verifier, new LauncherAppStarter(log), new RestartSignal(log), Streams,
            board, tally, clock, log);
    }

    /// <summary>
    /// These field initializers run before the constructor body, so the constructor's lambdas and
    /// arguments already see clock, driver, links, board, tally, verifier and secureInput set.
    /// </summary>
    private readonly EngineClock clock = new();
    private readonly DriverConnection driver = new();
    private readonly WindowsLinkFacts links = new();
    private readonly ComputerStatusBoard board = new();
    private readonly ConsoleTally tally = new();
    private readonly SnapshotVerifier verifier = new(SnapshotTrust.Production);
    private readonly SecureInputLink secureInput = new(EngineSecureInput.Write, EngineSecureInput.Query,
        EngineSecureInput.Release, EngineSecureInput.Watch);

    public bool Run()
    {
        // Not awaited: a slow or failing encoder query never delays the console or the service
        // loop, and its failure is only logged.
        Task.Run(AskEveryGpu);
        console.Start();
        // Returns the service loop's own success flag, which Main turns into the exit code.
        return service.Run(Ending, console.SystemDidWake);
    }

    public void Dispose()
    {
        // The console goes first so its sessions stop using input, secure input, links, driver and
        // engine before those are disposed.
        console.Dispose();
        input.Dispose();
        secureInput.Dispose();
        links.Dispose();
        driver.Dispose();
        engine.Dispose();
        verifier.Dispose();
    }

    // Warms every graphics card's encoder list once at start, off the service thread.
    private void AskEveryGpu()
    {
        try
        {
            foreach (Gpu gpu in encoders.Gpus())
                encoders.QueryOnly(gpu.Adapter, false);
        }
        catch (Exception failure)
        {
            log.Write(LogLevel.Error, "engine", "Asking the graphics cards' encoders at start failed: " + failure.Message);
        }
    }

    private void Ending(ServiceEnd end)
    {
        // A shutdown is passed as true to the quit; the wait is bounded so a Computer that never
        // answers cannot hold the process open.
        if (!console.Quit(end == ServiceEnd.Shutdown).Wait(GoodbyeLimit))
            log.Write(LogLevel.Warning, "host", $"Stopped without every goodbye after {GoodbyeLimit.TotalSeconds:0} s");
    }

    // One console record's sessions: its own stores, the driver's monitors at
    // the record's connectors, and the engine's adapters for every port.
    private ComputerSessions Streams(ConsoleRecord record)
    {
        var stores = new ConsoleRecordStores(record);
        var connectors = new ConnectorIndexMap(stores);
        // Each display's connector index is cast to uint, so a negative index would wrap to a
        // large value.
        foreach (ConsoleDisplay display in record.Displays)
            connectors.Keep(display.Id, (uint)display.ConnectorIndex);
        var monitors = new DriverMonitors(driver, connectors, log);

        var ports = new ComputerPorts(clock, new EngineConnections(engine),
            new EnginePictureStreams(engine, () => driver.RenderAdapter),
            new EngineSpeedTestSender(engine), monitors, new DriverCursorWatch(driver, monitors, clock),
            encoders, discovery, links, stores, stores, stores, tally, log, input,
            null, new ProcessUsageReader(), keys, textFocus, null, null, null,
            secureInput, new ScreenWaker(log), null);
        var identity = new ComputerIdentity(record.OwnerComputer, Dns.GetHostName(),
            Environment.OSVersion.Version.ToString(3), AppVersion.Version, AppVersion.Build, null);

        // Each record's sessions launch their graphics-card work before being handed to the
        // console.
        var sessions = new ComputerSessions(ports, identity, board, null, null, null, null, null, null, true);
        sessions.GraphicsCards.Launch();
        return sessions;
    }
}
