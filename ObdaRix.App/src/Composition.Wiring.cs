using System.Net;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Account;
using ObdaRix.Infrastructure.Analytics;
using ObdaRix.Infrastructure.Camera;
using ObdaRix.Infrastructure.Discovery;
using ObdaRix.Infrastructure.Driver;
using ObdaRix.Infrastructure.Engine;
using ObdaRix.Infrastructure.Files;
using ObdaRix.Infrastructure.Input;
using ObdaRix.Infrastructure.Platform;
using ObdaRix.Infrastructure.Recording;
using ObdaRix.Infrastructure.Screenshots;
using ObdaRix.Infrastructure.Updates;
using ObdaRix.Infrastructure.WindowControl;
using ObdaRix.Presentation;
using Microsoft.UI.Dispatching;

namespace ObdaRix.App;

// The constructor builds every part in the order each needs the others: the log's settings and the
// host first, then the engine and the driver, the input and the cameras, the account's backend and
// the features, and the Pro tools last. QuitAsync takes them down the other way round. Start runs
// on the interface thread: the shell, the features' start, the sessions and the notifications.
internal sealed partial class Composition
{
    /// <summary>The Host service, as the Service Control Manager knows it.</summary>
    private const string HostServiceName = "ObdaRixHost";

    private readonly IClock clock;

    public Composition(AppConfiguration configuration, AccountConfiguration accountConfiguration, RotatingLog log)
    {
        this.configuration = configuration;
        this.accountConfiguration = accountConfiguration;
        this.log = log;
        settings = new JsonSettingsStore(configuration.Settings, log);
        log.Verbosity = settings.Read(ComputerSettings.LogVerbosity);
        host = new HostSystem(log);
        menuTheme = new NativeMenuTheme(log);
        diagnostics = new DiagnosticsArchive(configuration.Logs, configuration.Settings, DisplayHardware);
        computer = new ComputerIdentity(new InstallationId(StoredId(ComputerSettings.Installation)), Dns.GetHostName(),
            Environment.OSVersion.Version.ToString(3), AppVersion.Version, AppVersion.Build);
        var secureStore = new ProtectedFileStore(configuration.Secure, log);

        // The engine and the driver, which every display session goes through.
        clock = new EngineClock();
        engine = new EngineHost(log, CaptureSource.OwnThenHelper);
        driver = new DriverConnection();
        var monitors = new DriverMonitors(driver, new ConnectorIndexMap(settings), log);
        var encoders = new EngineEncoderCapabilities(engine, () => driver.RenderAdapter, log);
        var media = new EngineMediaChannels(engine);
        links = new WindowsLinkFacts();

        // The input a display sends: through the helper on this desktop, through the engine on the
        // secure one.
        helper = new HelperPipe(log);
        secureInput = new SecureInputLink(EngineSecureInput.Write, EngineSecureInput.Query,
            EngineSecureInput.Release, EngineSecureInput.Watch);
        input = new InputPoster(helper, secureInput, clock);
        textFocus = new TextFocusWatch();
        cameras = new VirtualCameras(log);

        analytics = new BackendAnalyticsRecorder(accountConfiguration.BaseAddress, StoredId(AnalyticsInstallation),
            AppVersion.Version, log);
        backend = new WindowsAccountBackend(accountConfiguration, computer, secureStore, log, link => host.Open(link.AbsoluteUri));
        launch = new LaunchOrder(log);
        board = new ComputerStatusBoard();

        var ports = new ComputerPorts(clock, new EngineConnections(engine),
            new EnginePictureStreams(engine, () => driver.RenderAdapter), new EngineSpeedTestSender(engine),
            monitors, new DriverCursorWatch(driver, monitors, clock), encoders,
            new WindowsDisplayDiscovery(links, log), links, settings, secureStore, new JsonKnownDisplays(settings),
            analytics, log, input, new DesktopLayout(), new ProcessUsageReader(),
            new KeyInjector(helper, secureInput), textFocus, DisplayHardware, new ConsoleHostLink(log),
            new WindowsWifiProfiles(), null, new ScreenWaker(log), new HostService(HostServiceName, log));

        sound = new ComputerSound(ports, media, new OutputVolume(log));
        camera = new ComputerCamera(ports, media, cameras);
        fileRoots = new FileSyncRoots(log, ExecutablePath, settings);
        files = new ComputerFiles(ports, new EngineFilesChannels(engine, log), fileRoots, board, computer.Name);
        // The greeting presents this PC's files identity, which the displays pin their files trust to.
        computer = computer with { IdentityKey = files.IdentityKey() };
        var errorSound = new ErrorSound();
        desktop = new ComputerDesktop(ports, new LowLevelInputCapture(log), errorSound);
        smartPower = new SmartPower(ports, new WakeDatagrams(), board, computer.Installation);
        var sharing = new SmoothnessSharingService(backend.SmoothnessSharing, new ComputerHardware(), computer, settings,
            analytics, log);
        sessions = new ComputerSessions(ports, computer, board, sound, camera, smartPower, desktop, files, sharing);
        // The account tells the sessions what it allows; they are there before its first answer.
        account = new AccountUseCases(backend, secureStore, settings, clock, analytics, log, board, sessions.AccountChanged);
        updater = WinSparkleUpdater.Start(
            new UpdaterConfiguration(configuration.AppcastUrl, configuration.AppcastPublicKey, AppVersion.Version),
            () => ui?.TryEnqueue(QuitForUpdate), log);
        updates = new UpdateUseCases(updater, analytics);
        reviewPrompt = new ReviewPrompt(settings, host, analytics);

        // The Pro tools: window shortcuts, workspaces, screenshots and recordings.
        var placer = new HelperWindowPlacer(helper);
        windowKeys = new WindowHotKeys(log);
        windows = new WindowFeatures(
            new WindowControlPorts(windowKeys, new ForegroundWindows(placer), new MonitorAreas(), errorSound, settings,
                clock, analytics, log),
            board, desktop);
        workspaceKeys = new WindowHotKeys(log);
        apps = new AppLauncher();
        icons = new AppIcons();
        workspaces = new WorkspaceFeatures(
            new WorkspacePorts(workspaceKeys, new WorkspaceWindows(placer, () => monitors.Current), apps, sessions.DisplayOn,
                errorSound, settings, clock, analytics, log),
            board);
        captureKeys = new CaptureHotKeys(log);
        freezer = new ScreenFreezer(log);
        screenshots = new ScreenshotFeature(
            new ScreenshotPorts(captureKeys, freezer, new ChromeWindows(log), new TextRecognizer(), new PngWriter(),
                new PointerCursors(), new EscapeKey(), sessions.DisplayScreens, settings, clock, analytics, log),
            board);
        microphones = new MicrophoneList();
        recordings = new ScreenRecordings(new AreaRecorder(log), new RecordingExporter(), new RecordingFiles(), microphones,
            configuration.Recordings, log);

        sessionsStarted = Task.CompletedTask;
    }

    /// <summary>
    /// Called once by App.OnLaunched, on the interface thread: the shell is made there, the features
    /// start, the graphics cards are asked and the sessions start off that thread, and Windows'
    /// notifications are followed last.
    /// </summary>
    public void Start()
    {
        ui = DispatcherQueue.GetForCurrentThread();
        // Before any menu is made: menus take their colours when they are first made.
        menuTheme.FollowAppsTheme();
        shell = new PresentationShell(new ShellServices(computer, board, sessions, sound, camera, account, updates, windows,
            WorkspacesActions.Of(workspaces, apps.IsInstalled, icons.Read), desktop, smartPower, files, screenshots,
            recordings, reviewPrompt, () => board.Current.Entitlement!, settings, analytics, HostActions()));
        workspaces.Changed += shell.WorkspacesChanged;
        workspaces.SaveAsked += shell.AskToSaveWorkspace;
        sessions.SecureScreensChanged += OpenAtSignInWithSignInScreen;

        reviewPrompt.Start(DateTimeOffset.Now);
        sound.Start();
        files.Start();
        smartPower.Start();
        windows.Start();
        workspaces.Start();
        screenshots.Start();
        shell.Start();

        // The encoder query can take seconds; the sessions start once it has picked the card.
        sessionsStarted = launch.Run(
            ("the graphics card's pick", sessions.GraphicsCards.Launch),
            ("the sessions", StartSessions));

        power = new PowerNotifications(OnSleep, OnWake, OnSessionEnding, new RestartSignal(log), log);
        consoleNotifications = new ConsoleNotifications(sessions.ConsoleChanged, clock, log);
        network = new NetworkReturns(account.RefreshIfStale);
        // A snapshot restored from an earlier run is asked about again when it is already stale.
        account.RefreshIfStale();
    }
}
