using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Application;

/// <summary>
/// This app's one registry of displays and of their sessions. Every change of its state runs on its mailbox.
/// </summary>
public sealed partial class ComputerSessions : IConsoleHostListener, IDiscoveryListener, ILinkFactsListener, IDisposable, IConsoleStreams, ISignInScreenSetting
{
    /// <summary>
    /// How long the app waits for the primary display to appear when the person puts it first. Windows
    /// always puts the display that appears first on top, so a display found inside this window is found in
    /// the order the person chose; a display that appears later goes wherever Windows first puts it.
    /// </summary>
    public static readonly TimeSpan PrimaryMonitorWait = TimeSpan.FromSeconds(15);

    private static readonly IReadOnlyDictionary<LinkKind, MonotonicInstant> NoFailures =
        PathMeasurements.None.Failed;

    /// <summary>The connection to the Host, alive since it arrives and gone when it stops connecting.</summary>
    private IDisposable? hostLink;

    /// <summary>Whether the Host is connected right now.</summary>
    private bool isHostAttached;

    /// <summary>Whether the Host's application window is on screen on a console, and so owns its notice.</summary>
    private bool hostShowsConsole;

    /// <summary>Why this App released the displays to the Host just now, while it still stands in for it.</summary>
    private HostHandover handover;

    /// <summary>
    /// Why this app released its displays to the Host: to let it take over, or because this person signs
    /// out and the Host comes back to own the notice until the next person. Either way, this App steps back.
    /// </summary>
    private enum HostHandover
    {
        None,

        /// <summary>While Windows shows another person's session.</summary>
        WhileElsewhere,

        /// <summary>This person signs out and the Host's notice appears: all are released.</summary>
        SigningOut,
    }

    /// <summary>The timers the registry arms on its mailbox.</summary>
    private enum RegistryTimer
    {
        RouteAgain,
        Statistics,
        PrimaryMonitor,
    }

    /// <summary>What one display's links are chosen by: its discovery, the facts about its links and the person's preferences.</summary>
    private sealed record DisplayPaths(DiscoveredDisplay Display, LinkChoiceFacts Facts, LinkPreferences Preferences);

    /// <summary>
    /// Whatever this PC's own console shows, and whether this person's app dials. Starts locked to be safe;
    /// the facts arrive with the first lock-state observation on the mailbox.
    /// </summary>
    private ConsoleState console = ConsoleState.Locked;

    private readonly ComputerPorts ports;

    private ProFeatureState proFeatures = ProFeatureState.Locked;

    /// <summary>
    /// The identity of the PC the Host normally logs on, taken from its console record, and so the identity
    /// of the PC that owns this machine's console. Until the record says otherwise, this App's own.
    /// Set on the mailbox thread.
    /// </summary>
    private volatile ComputerIdentity computer;

    private readonly ComputerStatusBoard board;

    private readonly ComputerSound? sound;

    private readonly ComputerCamera? camera;

    private readonly SmartPower? power;

    private readonly ComputerDesktop? desktop;

    private readonly ComputerFiles? files;

    /// <summary>Whether this app is the Host's own, which shows its own picture and no others.</summary>
    private readonly bool inHost;

    private readonly IReadOnlyList<string> offers;

    private readonly SmoothnessSharingService? sharing;

    private readonly TrustedDisplays trust;

    /// <summary>Serializes every change of registry state, so concurrent provider events apply in order.</summary>
    private readonly SerialMailbox mailbox;

    private readonly TextFocusTracker? textFocus;

    private readonly TileEncoderProbeRunner tileProbe;

    /// <summary>Why nothing connects, while something holds the displays. Mailbox thread.</summary>
    private AccessBlock? block;

    /// <summary>
    /// The account's verdict, kept for streaming: a display that connected before sign-in still reports
    /// this, so its screen follows the account too. Changed on the mailbox thread.
    /// </summary>
    private EntitlementSnapshot? entitlement;

    /// <summary>Whether this PC is asleep right now, which the board shows until it wakes.</summary>
    private bool isAsleep;

    /// <summary>Whether the person is quitting, so nothing connects again until this object is disposed.</summary>
    private bool hasQuit;

    private IDisposable? discovery;

    private readonly MailboxTimers<RegistryTimer> timers;

    private IDisposable? linkWatch;

    /// <summary>Whether the App has released its displays to the Host to play a movie at full speed.</summary>
    private bool isYielded;

    /// <summary>The primary monitor the person put first, if it has not appeared yet; null when no display is to be put first.</summary>
    private InstallationId? awaitedPrimary;

    /// <summary>Whether a setup that needs a released display is running, so no display connects again until it ends.</summary>
    private bool setupHolds;

    /// <summary>
    /// Whether secure screens are shown on this PC's Displays. False at start: Pro may not be allowed,
    /// and what is followed afterwards goes through the mailbox.
    /// </summary>
    private volatile bool showsSecureScreens;

    /// <summary>
    /// Whether the sign-in screen is switched on and the Host service cannot show it: reported on the
    /// board, never published to a display.
    /// </summary>
    private volatile bool isHostUnavailable;

    /// <summary>
    /// The display whose smoothness check has started and has not finished, with whether that check is
    /// still running: one check runs on this PC at a time.
    /// </summary>
    private (InstallationId Display, bool Running)? checking;

    /// <summary>Windows ends this person's session, or the app closes: the displays go to the Host, or every session quits.</summary>
    public async Task SessionEnding(SessionEnd end)
    {
        // Both are filled inside the mailbox step and awaited only after it returns, so a
        // session's farewell never blocks the mailbox that the session itself posts back to.
        Task? handing = null;
        var restarting = false;
        await mailbox.Run(() =>
        {
            if (!isHostAttached)
            {
                // Without an attached Host there is nothing to hand to and nothing to shut down,
                // but the quit below still runs.
                return; // this App stands in for it and only props the notice
            }

            if (end == SessionEnd.SignOut && hostShowsConsole)
            {
                handing = HandToHost(HostHandover.SigningOut);
            }
            else if (end is SessionEnd.Restart or SessionEnd.Shutdown)
            {
                // Only a restart while the Host shows the console keeps displays waiting for it; a
                // power-off or a restart without the Host's window quits them outright.
                restarting = end == SessionEnd.Restart && hostShowsConsole;
                ports.ConsoleHost?.ShutDown();
            }
        }).ConfigureAwait(false);
        // A sign-out handing to the Host replaces the quit: the sessions end inside HandToHost,
        // and then the Host is handed the displays. Closing the app alone never asks the displays
        // anything.
        await (handing ?? Quit(false, end != SessionEnd.AppClosed,
            restarting ? new Predicate<InstallationId>(HostDials) : null)).ConfigureAwait(false);
    }

    /// <summary>The Host's connection arrived: its console appears wherever the person logs on next to it.</summary>
    void IConsoleHostListener.Attached(ConsoleAttached attached) => mailbox.Post(() =>
    {
        isHostAttached = true;
        // Recorded before PublishConsole and HostShows, which both read it to decide who owns the
        // notice.
        hostShowsConsole = attached.ShowsConsole;
        ports.Log.Write(LogLevel.Info, "session",
            $"The Host is attached, streams {attached.Streaming.Count} Displays and " +
            (attached.ShowsConsole ? "shows" : "may not show") + " the console");
        RecordConsoleCounters(attached.Counters);
        // Adopted before publishing, so the Host's record is sent under the Installation it names,
        // not this app's own.
        AdoptComputer(attached.Computer);
        PublishConsole();
        // A Host attaching while another session is on the console takes the displays at once.
        FollowConsole();
        // Runs last, because it connects the displays the Host shows and publishes the rows that
        // depend on everything set above.
        HostShows(attached.Streaming);
    });

    /// <summary>The Host released <paramref name="released"/>'s display back to this app.</summary>
    void IConsoleHostListener.Released(ConsoleReleased released) => mailbox.Post(() =>
    {
        // A display with no session here has nothing to release, so the call is skipped.
        sessions.GetValueOrDefault(released.Display)?.HostReleased();
    });

    /// <summary>The Host reports what it shows now.</summary>
    void IConsoleHostListener.Showing(ConsoleShowing showing) => mailbox.Post(() =>
    {
        // Only a real change is logged; the streaming list and the Computer are applied every
        // time.
        if (showing.ShowsConsole != hostShowsConsole)
        {
            hostShowsConsole = showing.ShowsConsole;
            ports.Log.Write(LogLevel.Info, "session",
                "The Host " + (hostShowsConsole ? "now shows" : "no longer shows") + " the console");
        }

        AdoptComputer(showing.Computer);
        HostShows(showing.Streaming);
    });

    /// <summary>The Host is no longer there, also without the person signing in: this App shows its own console again.</summary>
    void IConsoleHostListener.Detached() => mailbox.Post(() =>
    {
        if (isHostAttached)
        {
            ports.Log.Write(LogLevel.Info, "session", "The Host left; this PC's console follows the lock rule alone");
        }

        isHostAttached = false;
        hostShowsConsole = false;
        // A fresh map, not a clear, because the earlier one may still be reached from a snapshot
        // taken before.
        hostShows = new Dictionary<InstallationId, ConsoleDisplay>();
        // Every session learns the Host holds nothing, since a Host gone away releases all its
        // displays.
        Each(session => session.HostReleased());
        Publish();
    });

    /// <summary>
    /// Keeps the displays at their place: handed to the Host while this person's session is not the one on
    /// the console, or taken back here once it is again. Runs on the mailbox thread.
    /// </summary>
    private void FollowConsole()
    {
        // Hands over only once: a second lock-state change while already handed does nothing, and
        // a sign-out handover is never undone here.
        if (handover == HostHandover.None && isHostAttached && console.IsElsewhere)
        {
            _ = HandToHost(HostHandover.WhileElsewhere);
        }
        else if (handover == HostHandover.WhileElsewhere && !console.IsElsewhere)
        {
            // Only a handover made because another session was on the console is undone when this
            // session returns; a sign-out handover stays.
            Reclaim();
        }
    }

    /// <summary>
    /// Takes back every display the Host shows while a block holds the displays and this person's session
    /// is on the console. Mailbox thread.
    /// </summary>
    private void GiveBackWhileBlocked()
    {
        // Displays are taken back from the Host only while this session is on the console, since a
        // blocked account leaves nothing here to show them.
        if (block is not null && isHostAttached && !console.IsElsewhere
            && ports.ConsoleHost is { } host)
        {
            foreach (var id in hostShows.Keys)
            {
                host.Take(new ConsoleTake(id, GivesBack: true));
            }
        }
    }

    /// <summary>
    /// Records the displays the Host shows: a display this app does not know yet takes over the Host's
    /// pinned identity and encryption requirement, and every session learns that the Host holds it. Mailbox
    /// thread.
    /// </summary>
    private void HostShows(IReadOnlyList<ConsoleDisplay> displays)
    {
        // Replaced whole on every report, so a display the Host stopped showing drops out here.
        hostShows = displays.ToDictionary(display => display.Id);
        foreach (var display in displays)
        {
            // Pinning and the encryption requirement are taken from the Host only for a display
            // with no record here; a known display keeps its own trust.
            if (!known.ContainsKey(display.Id))
            {
                if (display.PinnedIdentity is { } identityKey)
                {
                    trust.PinIfNew(display.Id, ConnectionIdentity.FromBase64(identityKey));
                }

                if (display.RequiresEncryption)
                {
                    trust.RequireEncryption(display.Id);
                }
            }
            sessions.GetValueOrDefault(display.Id)?.HostHolds();
        }

        // Only the displays discovery still sees are connected, so a display known only through
        // the Host does not dial blindly.
        ConnectAppeared(seenSince.Keys.Where(hostShows.ContainsKey).ToHashSet());
        // Runs after the map is updated, so displays just shown by the Host are taken back as
        // well.
        GiveBackWhileBlocked();
        Publish();
    }

    /// <summary>The display the console record remembers, as the app knows a known display; null if the Host does not show it.</summary>
    private KnownDisplay? FromHost(InstallationId id) =>
        hostShows.TryGetValue(id, out var display)
            ? new KnownDisplay(display.Id, display.Name, false, display.Measurements, display.DeviceKind)
            : null;

    /// <summary>
    /// The console record names the Computer this PC is: this app dials as that Installation from now on,
    /// and every session still dialling starts over as it.
    /// </summary>
    private void AdoptComputer(InstallationId? recorded)
    {
        // Nothing happens when the record names no Computer or the one this app already dials as.
        if (recorded is not { } id || id == computer.Installation)
        {
            return;
        }

        ports.Log.Write(LogLevel.Info, "session",
            $"This app dials as the console record's Computer {id} from now on");
        computer = computer with { Installation = id };
        // Persisted as 32 hex digits with no dashes, the "N" format of Guid.
        ports.Settings.Write(ComputerSettings.Installation, id.Value.ToString("N"));
        power?.Adopt(id);

        // Only sessions still dialling restart; a connected one keeps its link under the old
        // identity.
        foreach (var session in sessions.Values.Where(session =>
                     reports.GetValueOrDefault(session.Id)?.Status.Phase is { IsTrying: true } phase
                     && !phase.IsConnected))
        {
            // A session already mid-dial dials again, now as this console's PC.
            session.HandToHost(null);
            session.Connect(ConnectOrigin.Watching);
        }
    }

    /// <summary>The displays released to the Host.</summary>
    private readonly HashSet<InstallationId> handed = new();

    /// <summary>
    /// Releases every streaming display to the Host. When the Host shows the console, it is handed the
    /// displays once every session has ended. Mailbox thread.
    /// </summary>
    private Task HandToHost(HostHandover why)
    {
        // Text focus stops first, so no focus report reaches a display that is being released.
        textFocus?.Stop();
        // Publishing runs before the handover is set, because PublishConsole does nothing once a
        // handover stands.
        PublishConsole();
        handover = why;
        List<InstallationId> shown;
        // Copied under the lock because connected is also read off the mailbox during a yield.
        lock (connected)
        {
            shown = connected.ToList();
        }

        handed.UnionWith(shown);
        ports.Log.Write(LogLevel.Info, "session",
            (hostShowsConsole ? "The Host takes over" : "This app lets go of") + $" {shown.Count} Displays: {why}");
        // A farewell is sent only when the Host shows the console. Signing out tells the display
        // that the console returns; otherwise it tells the display that a person is present.
        PeerFarewell? notice = !hostShowsConsole ? null
            : why == HostHandover.SigningOut ? PeerFarewell.SigningOut : PeerFarewell.SigningIn;
        // Displays the Host would not dial get no farewell, so they do not wait for it.
        var ending = sessions.Values.Select(session => session.HandToHost(HostDials(session.Id) ? notice : null)).ToList();
        if (!hostShowsConsole)
        {
            return Task.WhenAll(ending);
        }

        // With the Host showing the console, it is handed the displays only after every session
        // has ended, so no display is held from both sides at once.
        return AfterSessions();

        async Task AfterSessions()
        {
            await Task.WhenAll(ending).ConfigureAwait(false);
            await (ports.ConsoleHost?.Hand(new ConsoleHand(shown)) ?? Task.CompletedTask).ConfigureAwait(false);
        }
    }

    /// <summary>This App's hold lets go: its displays dial again.</summary>
    private void Reclaim()
    {
        handover = HostHandover.None;
        ports.Log.Write(LogLevel.Info, "session", $"{handed.Count} Displays come back from the Host");
        // Displays handed over while the Host shows the console are marked as held by it before
        // they dial again, so they do not fight it for the picture.
        if (isHostAttached && hostShowsConsole)
        {
            foreach (var id in handed)
            {
                Session(id).HostHolds();
            }
        }

        handed.Clear();
        // Every display still seen dials again, not only the ones handed over.
        ConnectAppeared(seenSince.Keys.ToHashSet());
    }

    /// <summary>
    /// Counts a closed notice's counters into analytics: the time the notice was on screen, and every
    /// failure.
    /// </summary>
    private void RecordConsoleCounters(ConsoleCounters counters)
    {
        // A notice that was never on screen records no length; its failures are still counted.
        if (counters.TimeShown > TimeSpan.Zero)
        {
            ports.Analytics.Record(new AnalyticsEvent.ConsoleScreenShown(
                AnalyticsBuckets.Length(counters.TimeShown)));
        }

        foreach (var cause in counters.Failures)
        {
            ports.Analytics.Record(new AnalyticsEvent.ConsoleScreenFailed(cause));
        }
    }

    /// <summary>What this PC's console shows changed: locking, or another session being the one there.</summary>
    public void ConsoleChanged(ConsoleState state)
    {
        // Built as a local function and posted, so the caller's thread never touches registry
        // state.
        void Apply()
        {
            console = state;
            ports.Log.Write(LogLevel.Info, "session",
                $"This PC's console: locked {state.IsLocked}, another session {state.IsElsewhere}, screens off {state.IsDisplayOff}" +
                (state.IsSigningOut ? ", its session signs out" : ""));
            // The handover runs before the per-session update, so sessions see the new state with
            // the displays already in place.
            FollowConsole();
            GiveBackWhileBlocked();
            Each(session => session.ConsoleChanged(state));
        }

        mailbox.Post(Apply);
    }

    /// <summary>Publishes what the Host shows while this App alone stands in for it; while the Host holds the displays, nothing is published.</summary>
    private void PublishConsole()
    {
        // Nothing is published while a handover stands, or with no Host, so the Host is never told
        // about displays it already holds.
        if (!isHostAttached || handover != HostHandover.None || ports.ConsoleHost is not { } host)
        {
            return;
        }

        // Displays the person opted out of automatic connection are never offered to the Host, and
        // ConsoleDisplayOf drops displays with no connector yet.
        var displays = known.Values.Where(record => !record.OptedOutOfAutomaticConnection)
            .Select(ConsoleDisplayOf).OfType<ConsoleDisplay>().ToList();
        // This call also saves the current primary, so publishing keeps the remembered one up to
        // date.
        var primary = RememberPrimaryDisplay();
        // A primary is sent only if it is among the displays published; otherwise the Host gets
        // none.
        host.Publish(new ConsolePublish(computer.Installation, displays,
            primary is { } primaryId && displays.Any(display => display.Id == primaryId) ? primary : null,
            entitlement?.Signed, ports.Settings.Read(ComputerSettings.ShowsSignInScreen)));
    }

    /// <summary>A known display as the Host alone shows it: null until this Computer dialled it once.</summary>
    private ConsoleDisplay? ConsoleDisplayOf(KnownDisplay record)
    {
        // A display with no remembered connector has never had a Virtual Monitor here, so the Host
        // cannot show it.
        if (ports.Monitors.Connector(record.Id) is not { } connector)
        {
            return null;
        }
        var qualities = new Dictionary<LinkKind, QualityLevel>();
        // Only link kinds with a remembered quality go in; the Host works out the rest itself.
        foreach (var kind in Enum.GetValues<LinkKind>())
        {
            if (ports.Settings.Read(ComputerSettings.Quality(record.Id, kind)) is { } remembered)
            {
                qualities[kind] = remembered;
            }
        }

        return new ConsoleDisplay(record.Id, record.Name, record.DeviceKind, record.Measurements, qualities,
            connector, trust.Identity(record.Id)?.ToBase64(), trust.RequiresEncryption(record.Id),
            IsUpBeforeSignIn(record), ports.Settings.Read(ComputerSettings.KeyboardMouse(record.Id)));
    }

    /// <summary>Whether this display dials over a link the Host brings up before any account is signed in.</summary>
    private bool IsUpBeforeSignIn(KnownDisplay record)
    {
        var routed = routes.GetValueOrDefault(record.Id)?.Interface;
        // The live route comes first; without one, the link of the most recent measurement
        // decides.
        var link = routed?.Kind
            ?? record.Measurements.MaxBy(measurement => measurement.MeasuredAt)?.Link;
        switch (link)
        {
            // Cable links are up before any account is signed in.
            case LinkKind.DeviceCable or LinkKind.Thunderbolt or LinkKind.UsbNetwork:
                return true;
            case LinkKind.Wifi:
                // A personal-area link is up before sign-in only when its Wi-Fi profile is shared
                // with all users.
                var iface = routed
                    ?? links.Interfaces.FirstOrDefault(known => known.Kind == LinkKind.Wifi);
                return iface is not null && ports.WifiProfiles?.IsSharedWithAllUsers(iface.Id) == true;
            default:
                return false;
        }
    }

    /// <summary>The display whose monitor is primary right now, remembered as the one the person wants first.</summary>
    private InstallationId? RememberPrimaryDisplay()
    {
        var remembered = ports.Settings.Read(ComputerSettings.PrimaryDisplay);
        var live = reports.Values.Where(report => report.Monitor is not null).ToList();
        // With no live monitor, the remembered choice stays as it is rather than being overwritten
        // with nothing.
        if (live.Count == 0)
        {
            return remembered;
        }

        // With live monitors but none of them primary, this writes null and so forgets the
        // remembered primary.
        var first = live.FirstOrDefault(report =>
            ports.Layout?.Bounds(report.Monitor!.Output) is { IsPrimary: true })?.Display;
        if (first != remembered)
        {
            ports.Settings.Write(ComputerSettings.PrimaryDisplay, first);
        }

        return first;
    }

    /// <summary>The displays the Host's console shows, by their id.</summary>
    private Dictionary<InstallationId, ConsoleDisplay> hostShows = new();

    /// <summary>Every session this app has, one per display its person wants to talk to.</summary>
    private readonly Dictionary<InstallationId, ComputerSession> sessions = new();

    /// <summary>The latest report of every session, kept here because rows come from all of them.</summary>
    private readonly Dictionary<InstallationId, SessionReport> reports = new();

    /// <summary>Which link each display dials over, and why, republished with every change.</summary>
    private readonly Dictionary<InstallationId, DisplayRoute> routes = new();

    /// <summary>When discovery first saw each display that it still sees.</summary>
    private readonly Dictionary<InstallationId, MonotonicInstant> seenSince = new();

    /// <summary>
    /// The displays with a live connection right now, kept under their lock so a yield to a movie can read it off-mailbox.
    /// </summary>
    private readonly HashSet<InstallationId> connected = new();

    private Dictionary<InstallationId, KnownDisplay> known = new();

    private volatile IReadOnlyList<DiscoveredDisplay> discovered = Array.Empty<DiscoveredDisplay>();

    private LinkFactsSnapshot links = LinkFactsSnapshot.Empty;

    private string loggedDisplays = "";

    /// <summary>
    /// When each display's current attempt began to fail, per link kind, so a threshold can react to how
    /// long it fails.
    /// </summary>
    private readonly Dictionary<InstallationId, IReadOnlyDictionary<LinkKind, MonotonicInstant>> failures = new();

    /// <summary>Each display's quality facts, kept whole so a settings change can re-evaluate routing on the mailbox thread.</summary>
    private readonly Dictionary<InstallationId, DisplayPaths> paths = new();

    /// <summary>What each display's last routing logged as its alternatives, so the log records every change and nothing repeats.</summary>
    private readonly Dictionary<InstallationId, string> sightingLines = new();

    /// <summary>What this person's app showed each display under its row, last.</summary>
    private readonly Dictionary<InstallationId, string> pathSummaries = new();

    /// <summary>Which links the log already listed, so every appearance is recorded once.</summary>
    private readonly HashSet<LinkInterfaceId> listedLinks = new();

    /// <summary>Every display the person has been offered the cable for, while the offer stands.</summary>
    private readonly HashSet<InstallationId> offeredCables = new();

    /// <summary>Which Virtual Monitor each display's window is fixed on, inside this PC.</summary>
    private volatile IReadOnlyList<(InstallationId Display, string Name, VirtualMonitor Monitor)> displayMonitors =
        Array.Empty<(InstallationId, string, VirtualMonitor)>();

    /// <summary>Every established connection's latest readout.</summary>
    private readonly Dictionary<InstallationId, StreamReadout> readouts = new();

    /// <summary>Every how many readings the statistics lines are written.</summary>
    private const int ReadingsPerLogLine = 5;

    private static readonly TimeSpan ReadingInterval = TimeSpan.FromSeconds(1);

    /// <summary>How many statistics readings have been taken.</summary>
    private int readings;

    /// <param name="sound">Absent on a PC with no speakers.</param>
    /// <param name="camera">Absent on a PC with no usable camera.</param>
    /// <param name="power">Absent where this Computer cannot be woken.</param>
    /// <param name="desktop">Absent in a host, where there is no picture of this PC for a display to control.</param>
    /// <param name="files">Absent in a host, where there is no desktop for a display to browse.</param>
    /// <param name="inHost">Whether this app is the Host's own, which never shows secure screens itself.</param>
    /// <param name="sharing">Ways of sharing a smoothness result.</param>
    public ComputerSessions(ComputerPorts ports, ComputerIdentity computer, ComputerStatusBoard board,
        ComputerSound? sound = null, ComputerCamera? camera = null, SmartPower? power = null,
        ComputerDesktop? desktop = null, ComputerFiles? files = null, SmoothnessSharingService? sharing = null,
        bool inHost = false)
    {
        this.ports = ports;
        this.computer = computer;
        this.board = board;
        this.sound = sound;
        this.camera = camera;
        this.power = power;
        this.desktop = desktop;
        this.files = files;
        this.inHost = inHost;
        // Each feature is offered to displays only when its part is present. For example, with no
        // camera and no files, "camera" and "files" are left out and the rest keep this order.
        offers = new (bool Has, string[] Names)[]
            {
                (ports.Input is not null, new[] { "touch", "keyboardMouse" }),
                (sound is not null, new[] { "sound" }),
                (camera is not null, new[] { "camera" }),
                (power is not null, new[] { "power" }),
                (desktop is not null, new[] { "pictureInPicture", "desktopControl" }),
                (files is not null, new[] { "files" }),
                (ports.ScreenWaker is not null, new[] { "secureScreen" })
            }
            .Where(wired => wired.Has)
            .SelectMany(wired => wired.Names)
            .ToArray();
        this.sharing = sharing;
        trust = new TrustedDisplays(ports.SecureStore, ports.Log);
        mailbox = new SerialMailbox(ports.Log);
        // Timers fire through mailbox.Post, so their callbacks run on the mailbox like every other
        // state change.
        timers = new MailboxTimers<RegistryTimer>(ports.Clock, mailbox.Post);
        tileProbe = new TileEncoderProbeRunner(ports.Encoders, ports.Clock, ports.Log);
        GraphicsCards = new GraphicsCards(ports.Encoders, ports.Monitors, ports.Settings, ports.Log);
        if (sharing is not null)
        {
            // The handler posts to the mailbox because a sharing change may arrive on any thread.
            sharing.Changed += () => mailbox.Post(Publish); // the person choosing shares the table
        }

        // Text focus is followed only with keys, a focus source and input bounds all present;
        // otherwise textFocus stays null and every use is skipped.
        if (ports is { Keys: not null, TextFocus: { } focus, InputBounds: { } bounds })
        {
            textFocus = new TextFocusTracker(focus, bounds, ports.Clock, ports.Log,
                (display, report) => mailbox.Post(() =>
                    sessions.GetValueOrDefault(display)?.ShowTextFocus(report)));
        }
    }

    /// <summary>The graphics cards that Computer has got.</summary>
    public GraphicsCards GraphicsCards { get; }

    /// <summary>Loads the remembered displays and starts watching links and discovery.</summary>
    public void Start()
    {
        // Everything is wired on the mailbox, so no listener event can arrive before known and
        // links are loaded.
        mailbox.Post(() =>
        {
            known = ports.KnownDisplays.Load().ToDictionary(display => display.Id);
            links = ports.Links.Current;
            linkWatch = ports.Links.Watch(this);
            hostLink = ports.ConsoleHost?.Attach(this);
            // Discovery starts after the known displays are loaded, because its first report
            // decides which of them connect automatically.
            discovery = ports.Discovery.Start(this);
            ports.Monitors.MonitorsLost += OnMonitorsLost;
            tileProbe.Start();
            Publish();
        });
    }


    /// <summary>Asks that one display be connected, beginning or waking its session.</summary>
    public void Connect(InstallationId display) =>
        mailbox.Post(() => Session(display).Connect(ConnectOrigin.User));

    /// <summary>Stops the session for that display, forever until it is connected again.</summary>
    public void Disconnect(InstallationId display) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.Stop(SessionEndCause.DisconnectedByUser));

    public void ChooseQuality(InstallationId display, QualityChoice choice) =>
        mailbox.Post(() => Session(display).ChooseQuality(choice));

    /// <summary>The encoder from now on, and a connection that runs now on it drawing so.</summary>
    public void ChooseEncoder(InstallationId display, EncoderPreference encoder) =>
        ChangeStreamSetting(display, () =>
        {
            ports.Settings.Write(ComputerSettings.Encoder(display), encoder);
            ports.Analytics.Record(new AnalyticsEvent.EncoderChanged(encoder));
        });

    /// <summary>The chroma from now on, and a connection that runs now on it changing so.</summary>
    public void ChooseFullColour(InstallationId display, bool fullColour) =>
        ChangeStreamSetting(display, () => ports.Settings.Write(ComputerSettings.FullColour(display), fullColour));

    /// <summary>The picture from now on, and a connection that runs now on it changing so.</summary>
    public void ChooseKeepsMotionSmooth(InstallationId display, bool keeps) =>
        ChangeStreamSetting(display, () =>
        {
            ports.Settings.Write(ComputerSettings.KeepsMotionSmooth(display), keeps);
            ports.Analytics.Record(new AnalyticsEvent.KeepsMotionSmoothChanged(keeps));
        });

    /// <summary>Whether the statistics overlay shows on every display from now on, on screens being showed.</summary>
    public void ShowStatisticsOverlay(bool shown) => mailbox.Post(() =>
    {
        ports.Settings.Write(ComputerSettings.ShowsStatisticsOverlay, shown);
        foreach (var session in sessions.Values)
        {
            session.StatisticsOverlayChosen();
        }
    });

    /// <summary>Answers "Test connection" at a display.</summary>
    public void TestConnection(InstallationId display) =>
        mailbox.Post(() => Session(display).TestConnection());

    /// <summary>Answers "Cancel speed test" at a display measuring its speed.</summary>
    public void CancelSpeedTest(InstallationId display) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.CancelSpeedTest());

    /// <summary>What the panel machine's own light is set to from now on, on a screen being showed.</summary>
    public void ChooseBrightness(InstallationId display, PanelBrightness level) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.ChooseBrightness(level));

    /// <summary>
    /// Forgets one display: its record and remembered links are erased, and it only returns if its own
    /// provider notices it again.
    /// </summary>
    public void Forget(InstallationId display) => mailbox.Post(() =>
    {
        // A live session forgets first and erases once it has ended, so nothing is written back
        // after the erase.
        if (sessions.Remove(display, out var session))
        {
            session.Forget(() => Erase(display));
        }
        else
        {
            Erase(display);
        }

        // Kept under the lock like every other change to connected.
        lock (connected)
        {
            connected.Remove(display);
        }
        reports.Remove(display);
        // A check on the forgotten display is dropped, so the next display's check is not held
        // back.
        if (checking is ({ } checkedDisplay, _) && checkedDisplay == display)
        {
            checking = null;
        }

        routes.Remove(display);
        failures.Remove(display);
        pathSummaries.Remove(display);
        sightingLines.Remove(display);
        known.Remove(display);
        power?.Forget(display);
        files?.Forgotten(display);
        ports.Analytics.Record(new AnalyticsEvent.DisplayForgotten());
        Publish();
        PublishConsole();
    });

    /// <summary>Whether streaming is blocked: the verdict a display is let connect by. Null lets it go on its own.</summary>
    public void AccountChanged(AccessBlock? newBlock, EntitlementSnapshot? newEntitlement,
        ProFeatureState newProFeatures) => mailbox.Post(() =>
    {
        var previousBlock = block;
        var previousSigned = entitlement?.Signed;
        block = newBlock;
        entitlement = newEntitlement;
        proFeatures = newProFeatures;
        // Only a real change of block reapplies it and gives displays back; the Pro state and the
        // sign-in screen are followed every time.
        if (previousBlock != newBlock)
        {
            ApplyBlock(previousBlock);
            GiveBackWhileBlocked();
        }

        Each(session => session.ProChanged(proFeatures == ProFeatureState.Allowed));

        // The previous signed entitlement decides whether the console must be published again.
        SignInScreenFollowsAccount(previousSigned);
        Publish();
    });

    /// <summary>The app is closing: every session quits.</summary>
    public Task Quit(bool forUpdate = false, bool asksDisplays = false, Predicate<InstallationId>? waitsForRestart = null) =>
        EverySession(
            () =>
            {
                // Set on the mailbox before the sessions quit, so nothing in the queue connects
                // again during the quit.
                hasQuit = true;
                textFocus?.Stop();
            },
            session => session.Quit(forUpdate, asksDisplays && power?.IsActive == true,
                waitsForRestart?.Invoke(session.Id) ?? false));

    /// <summary>Records what discovery currently sees.</summary>
    public void DisplaysChanged(IReadOnlyList<DiscoveredDisplay> displays) => mailbox.Post(() =>
    {
        var now = ports.Clock.Now;
        // A display is new only if it was not in the last report; one that is gone and comes back
        // gets a fresh time.
        var appeared = displays.Where(display => !seenSince.ContainsKey(display.Id)).Select(display => display.Id).ToHashSet();
        // Copied to a list, because seenSince is changed while the loop runs.
        foreach (var id in seenSince.Keys.Except(displays.Select(display => display.Id)).ToList())
        {
            seenSince.Remove(id);
        }

        foreach (var id in appeared)
        {
            seenSince[id] = now;
        }

        discovered = displays;
        // Routing runs before connecting, so a cable that appeared is seen as the origin below.
        Route();
        ConnectAppeared(appeared);
        Publish();
    });

    /// <summary>Records what the link providers currently see, and routes every display over the better one.</summary>
    public void LinksChanged(LinkFactsSnapshot facts) => mailbox.Post(() =>
    {
        links = facts;
        Route();
    });

    /// <summary>Applies a setting that changes the running streaming on the mailbox thread, and tells that display's session.</summary>
    private void ChangeStreamSetting(InstallationId display, Action write) =>
        mailbox.Post(() =>
        {
            write();
            sessions.GetValueOrDefault(display)?.StreamSettingsChanged();
        });

    public void Dispose()
    {
        // Unhooked first, so a lost monitor arriving during dispose posts nothing.
        ports.Monitors.MonitorsLost -= OnMonitorsLost;
        discovery?.Dispose();
        linkWatch?.Dispose();
        hostLink?.Dispose();
        // Posted rather than run here, so the timers are cancelled in order with whatever is still
        // queued.
        mailbox.Post(timers.CancelAll);
    }

    /// <summary>Every session learns that this PC lost its Virtual Monitors.</summary>
    private void OnMonitorsLost() => mailbox.Post(() => Each(session => session.MonitorsLost()));

    /// <summary>Connects what appeared, if nothing holds back and the person has not chosen to leave.</summary>
    private void ConnectAppeared(IReadOnlySet<InstallationId> appeared)
    {
        // A quit, a yield or any handover keeps every display from connecting by itself.
        if (hasQuit || isYielded || handover != HostHandover.None)
        {
            return;
        }

        // A known display connects unless it opted out; an unknown one connects only when the Host
        // shows it.
        foreach (var id in appeared.Where(id =>
                     known.TryGetValue(id, out var record)
                         ? !record.OptedOutOfAutomaticConnection
                         : hostShows.ContainsKey(id)))
        {
            // A session already dialling or connected is left alone.
            if (reports.GetValueOrDefault(id)?.Status.Phase.IsTrying != true)
            {
                // The origin tells the session whether this dial was started by a cable appearing.
                var origin = routes.GetValueOrDefault(id)?.Interface.IsCable == true
                    ? ConnectOrigin.CableAppeared
                    : ConnectOrigin.Watching;
                Session(id).Connect(origin);
            }
        }
    }

    /// <summary>Keeps a session's report, and follows what it changes.</summary>
    private void OnReport(SessionReport report)
    {
        // The previous report is kept to tell what changed, before it is replaced.
        var before = reports.GetValueOrDefault(report.Display);
        reports[report.Display] = report;
        // The primary wait and the check follow the new report before the connection set changes.
        FollowPrimaryMonitor(report);
        FollowSmoothnessCheck(report);
        // The connected set changes under the lock because Yield reads it off the mailbox.
        lock (connected)
        {
            if (report.Status.Phase.IsConnected)
            {
                connected.Add(report.Display);
            }
            else
            {
                connected.Remove(report.Display);
            }
        }

        if (!report.Status.Phase.IsConnected)
        {
            // A null readout removes the display and reports the change only when it held one.
            OnReadout(report.Display, null); // a closed connection has nothing to count
        }

        FollowStatistics();
        // The Host is told only when the connection changes or the requested quality changes.
        if (before?.Status.Phase.IsConnected != report.Status.Phase.IsConnected
            || before?.Quality?.Requested != report.Quality?.Requested)
        {
            PublishConsole(); // the Host shows this link in its own window
        }

        if (report.Status.Phase is ComputerSessionPhase.Idle)
        {
            // An idle session starts with no failures, so an old failure does not keep it off a
            // link.
            failures.Remove(report.Display);
        }

        Route();
    }

    /// <summary>A display's record changed: it is kept, routed again and published to the Host.</summary>
    private void OnRemembered(KnownDisplay record)
    {
        known[record.Id] = record;
        Route();
        PublishConsole();
    }

    /// <summary>The other displays streaming right now, not counting the one asking.</summary>
    private int OtherConnectedDisplays(InstallationId asking)
    {
        lock (connected)
        {
            return connected.Count(id => id != asking);
        }
    }

    /// <summary>Performs an action on every registered session.</summary>
    private void Each(Action<ComputerSession> action)
    {
        foreach (var session in sessions.Values)
        {
            action(session);
        }
    }

    /// <summary>
    /// Lets one display go to the Host, telling it that a person is present when the app signs in.
    /// </summary>
    public async Task Release(InstallationId display, bool appSignsIn)
    {
        var ending = Task.CompletedTask;
        PeerFarewell? notice = appSignsIn ? PeerFarewell.SigningIn : null;
        await mailbox.Run(() => ending = sessions.GetValueOrDefault(display)?.HandToHost(notice) ?? Task.CompletedTask)
            .ConfigureAwait(false);
        await ending.ConfigureAwait(false);
    }

    /// <summary>
    /// Whether this app keeps its displays back, so a movie the Host is playing runs at full speed. Returning
    /// reconnects whatever is in range.
    /// </summary>
    public void Yield(bool yields) => mailbox.Post(() =>
    {
        isYielded = yields;
        if (!yields)
        {
            ConnectAppeared(seenSince.Keys.ToHashSet()); // everything seen comes back
        }
        else
        {
            var shown = ConnectedDisplays();
            foreach (var session in sessions.Values.Where(session => !shown.Contains(session.Id)))
            {
                session.HandToHost(null);
            }
        }
    });

    /// <summary>The Host asks for this app to step back.</summary>
    Task IConsoleStreams.Quit(bool forUpdate, bool restarting) => Quit(
        forUpdate,
        false,
        restarting
            ? _ => true
            : null);

    /// <summary>From now on, mouse and keyboard act on the display's PC.</summary>
    public void ChooseKeyboardMouse(InstallationId display, bool isOn) => mailbox.Post(() =>
    {
        ports.Settings.Write(ComputerSettings.KeyboardMouse(display), isOn);
        ports.Analytics.Record(new AnalyticsEvent.KeyboardMouseSwitched(isOn));
        sessions.GetValueOrDefault(display)?.KeyboardMouseChanged();
        PublishConsole();
    });

    /// <summary>Asks for that display's Virtual Monitor to come up first, whenever this app next creates the monitors.</summary>
    public void PutPrimaryFirst(InstallationId primary) => mailbox.Post(() =>
    {
        if (reports.GetValueOrDefault(primary)?.Monitor is not null)
        {
            return; // already there, nothing waits
        }

        awaitedPrimary = primary;
        timers.Arm(RegistryTimer.PrimaryMonitor, PrimaryMonitorWait, StopAwaitingPrimary);
        Each(session => session.PrimaryWaitChanged(WaitsForPrimary(session.Id)));
    });

    /// <summary>Whether the given display should hold its monitor until the primary display's has appeared.</summary>
    private bool WaitsForPrimary(InstallationId display) => awaitedPrimary is { } primary && display != primary;

    /// <summary>A display's monitor appearing ends the wait, so nothing keeps waiting for one that is already there.</summary>
    private void FollowPrimaryMonitor(SessionReport report)
    {
        if (awaitedPrimary is { } primary && report.Display == primary && report.Monitor is not null)
        {
            StopAwaitingPrimary();
        }
    }

    /// <summary>Changes how this display's links are chosen, and routes again.</summary>
    public void ChangeLinkPreferences(
        InstallationId display, Func<LinkPreferences, LinkPreferences> change) =>
        mailbox.Post(() =>
        {
            ComputerSettings.WriteLinkPreferences(ports.Settings, display,
                change(ComputerSettings.LinkPreferences(ports.Settings, display)));
            Route();
        });

    /// <summary>Accepts the person's choice to take a cable's offer, remembered thereafter like any other choice.</summary>
    public void UseCable(InstallationId display) => mailbox.Post(() =>
    {
        if (!CableOffered(display))
        {
            return;
        }

        ports.Analytics.Record(new AnalyticsEvent.CableOfferAccepted());
        // Clears what was chosen before.
        ComputerSettings.WriteLinkPreferences(ports.Settings, display,
            ComputerSettings.LinkPreferences(ports.Settings, display) with { PreferredClass = 0 });
        Route();
    });

    /// <summary>Whether the person's preferences keep a live cable out of this display's route.</summary>
    private bool CableOffered(InstallationId id) =>
        paths.TryGetValue(id, out var facts) && LinkChoicePolicy.KeepsLiveCableOut(facts.Facts, facts.Preferences);

    /// <summary>Tells a display's session when its stored link preferences differ from the ones it was routed by.</summary>
    private void FollowLinkPreferences(InstallationId id, LinkPreferences routed)
    {
        var current = ComputerSettings.LinkPreferences(ports.Settings, id);
        if (current.PreferredClass != routed.PreferredClass
            || current.AllowsNetworkMode != routed.AllowsNetworkMode)
        {
            sessions.GetValueOrDefault(id)?.LinkPreferencesChanged();
        }
    }

    /// <summary>Keeps a display's chosen path, and logs its alternatives once each change.</summary>
    private void LogPath(InstallationId id, DisplayPaths found, LinkChoice choice)
    {
        var summary = PathLines.Sightings(found.Facts, found.Preferences);
        pathSummaries[id] = PathLines.Choice(choice);
        if (!sightingLines.TryGetValue(id, out var last) || last != summary)
        {
            sightingLines[id] = summary;
            ports.Log.Write(LogLevel.Info, "session", $"{id} sightings: {summary}");
        }
    }

    /// <summary>What this person's app shows as a display's full path line.</summary>
    private string PathSummary(InstallationId id) => PathLines.Summary(
        pathSummaries.GetValueOrDefault(id) ?? PathLines.Choice(new LinkChoice.Unavailable(LinkUnavailability.PeerNotSeen)),
        sightingLines.GetValueOrDefault(id) ?? "none");

    /// <summary>
    /// The facts a display's links are chosen by right now: its sightings, its measurements with the
    /// failures forgiven where due, and the person's preferences. Keeps the failures it leaves.
    /// </summary>
    private DisplayPaths Paths(DiscoveredDisplay display, MonotonicInstant now)
    {
        // The sightings are worked out from the current link facts each time.
        var sightings = PresenceRoutes.Sightings(display, links);

        var measurements = new PathMeasurements(
            known.GetValueOrDefault(display.Id)?.Measurements ?? Array.Empty<LinkMeasurement>(),
            reports.GetValueOrDefault(display.Id)?.Panel,
            failures.GetValueOrDefault(display.Id) ?? NoFailures).ForgivingFailures(sightings, now);
        failures[display.Id] = measurements.Failed;
        var facts = new LinkChoiceFacts(
            sightings,
            seenSince[display.Id],
            measurements,
            links.ThunderboltSpeed);
        return new DisplayPaths(display, facts, ComputerSettings.LinkPreferences(ports.Settings, display.Id));
    }

    /// <summary>Applies a route to its display's session and publishes it here, whenever it changes.</summary>
    private void SetRoute(InstallationId id, DisplayRoute route)
    {
        // An unchanged route is neither stored nor sent, so the session hears only real changes.
        if (routes.TryGetValue(id, out var current) && current == route)
        {
            return;
        }

        routes[id] = route;
        sessions.GetValueOrDefault(id)?.RouteChanged(route);
    }

    /// <summary>A display's live link went away: a pulled cable, or a path gone.</summary>
    private void PathWentAway(InstallationId id, LinkInterface live)
    {
        var movesOverNetwork = paths.TryGetValue(id, out var found) && LinkChoicePolicy.ReachesOverNetwork(found.Facts, found.Preferences);
        // A pulled cable moves to the network only when its kind moves and the network is
        // reachable; otherwise it is handled as a pulled cable.
        var respondsToPulled = LinkChoicePolicy.ResponseToPulled(live.Kind) == PulledCableResponse.MoveOntoNetwork
            && movesOverNetwork;
        if (live.IsCable && !respondsToPulled)
        {
            // Assumes a session exists for this display; sessions[id] throws otherwise.
            sessions[id].CablePulled();
        }
        else
        {
            sessions[id].PathGone();
        }
    }

    /// <summary>Reviews one display's session against the links it can reach now.</summary>
    private void Review(InstallationId id)
    {
        if (!sessions.TryGetValue(id, out var session) || reports.GetValueOrDefault(id) is not { } report)
        {
            return;
        }

        // Assumes paths already holds this display.
        var found = paths[id];
        // A display that was unreachable and now has a cable dials at once over it.
        if (report.Status.Phase.LastEndCause == SessionEndCause.ConnectionLost
            && LinkChoicePolicy.ReachesOverCable(found.Facts, found.Preferences))
        {
            session.Connect(ConnectOrigin.CableAppeared);
            return;
        }

        if (report is not { Path: { } live, Status: { Phase: ComputerSessionPhase.Connected } })
        {
            return; // nothing is streaming, so there is nothing to review
        }

        switch (LinkChoicePolicy.Review(live.Kind, report.Quality?.Recommended, found.Facts, found.Preferences,
                    ports.Clock.WallNow))
        {
            // A move is taken automatically; a measure is only offered.
            case LinkReview.Move move:
                session.OfferPath(PresenceRoutes.RouteTo(found.Display, move.To), movesAutomatically: true);
                break;
            case LinkReview.Measure measure:
                session.OfferPath(PresenceRoutes.RouteTo(found.Display, measure.Interface), movesAutomatically: false);
                break;
            // Leaving ends the session as lowered quality.
            case LinkReview.Leave:
                session.Stop(SessionEndCause.LinkNoLongerAllowed);
                break;
        }
    }

    /// <summary>Records when a display's link of that kind failed, and routes again.</summary>
    private void OnLinkFailed(InstallationId id, LinkKind kind)
    {
        // A new dictionary each time, since the stored one is shared read-only with
        // PathMeasurements.
        failures[id] = new Dictionary<LinkKind, MonotonicInstant>(failures.GetValueOrDefault(id) ?? NoFailures)
        {
            [kind] = ports.Clock.Now,
        };
        Route();
    }

    /// <summary>An unreachable display's status, with whether it can be reached over the network or a cable again.</summary>
    private ComputerSessionStatus WithCableHints(InstallationId id, ComputerSessionStatus status)
    {
        // Only an unreachable session with known paths gets hints; any other status is returned as
        // it came.
        if (status.Phase.LastEndCause != SessionEndCause.ConnectionLost || !paths.TryGetValue(id, out var found))
        {
            return status;
        }

        return status with
        {
            OffersContinueOverNetwork = LinkChoicePolicy.ReachesOverNetwork(found.Facts, found.Preferences),
            IsCableBack = LinkChoicePolicy.ReachesOverCable(found.Facts, found.Preferences),
        };
    }

    /// <summary>
    /// Returns the earlier of two instants, ignoring a missing one. For example, with left 5 s and
    /// right 3 s the result is 3 s; with left missing the result is right, which may be null too.
    /// </summary>
    private static MonotonicInstant? Earliest(MonotonicInstant? left, MonotonicInstant? right) =>
        left is { } known
            ? right is { } other && other < known ? other : known
            : right;

    /// <summary>This PC goes to sleep: every session is told, and whether this Computer can be woken.</summary>
    public Task SystemWillSleep() => EverySession(
        () =>
        {
            isAsleep = true;
            // Published before the sessions go to sleep, so the board shows sleep at once.
            Publish(); // the board shows what is true now, not what one person asked before sleeping
        },
        session => session.WillSleep(power?.IsActive == true));

    /// <summary>This PC is awake: every session waits for its person's next request again.</summary>
    public void SystemDidWake() => mailbox.Post(() =>
    {
        isAsleep = false;
        Each(session => session.DidWake());
        Publish();
    });

    /// <summary>Runs one act on the mailbox, then one on every session, and waits for all of them.</summary>
    private async Task EverySession(Action first, Func<ComputerSession, Task> each)
    {
        var done = new List<Task>();
        await mailbox.Run(() =>
        {
            first();
            // Collected inside the mailbox step and awaited outside it, so sessions that post back
            // cannot deadlock.
            done.AddRange(sessions.Values.Select(each));
        }).ConfigureAwait(false);
        await Task.WhenAll(done).ConfigureAwait(false);
    }

    /// <summary>Wipes one display's Advanced values, so it streams on the defaults.</summary>
    public Task ResetAdvanced(InstallationId display) => mailbox.Run(() =>
    {
        ports.Settings.Remove(SettingsReset.AdvancedOf(display));
        Recorded(SettingsResetScope.AdvancedDefaults, $"Reset the Advanced values of {display}");
        sessions.GetValueOrDefault(display)?.StreamSettingsChanged(); // a connection runs now on the defaults
        Route();
    });

    /// <summary>
    /// Wipes everything that decides how this PC streams and shows its screens, including every display's
    /// remembered values. Every display streams as it would on a fresh start from then on, and a connection
    /// that runs now on the old settings runs on the defaults from now on.
    /// </summary>
    public Task ResetAllSettings() =>
        RedialAfter(() =>
        {
            // Active sound and cameras are switched off before the settings are erased, while
            // their settings still say which are in use.
            if (sound?.Playing is { } playing)
            {
                sound.Choose(playing, false);
            }

            foreach (var display in known.Keys.Union(sessions.Keys)
                         .Where(display => ports.Settings.Read(ComputerCamera.UsesCamera(display))))
            {
                camera?.Choose(display, false);
            }

            files?.SetShowsDisplayFiles(false);
            // The erase comes before following the sign-in screen, the Host check and the publish,
            // so all of them read the defaults.
            ports.Settings.Remove(SettingsReset.CoversAll);
            Recorded(SettingsResetScope.AllSettings, "Reset all settings");
            FollowSignInScreen();
            CheckHost();
            PublishConsole();
            foreach (var session in sessions.Values)
            {
                session.StatisticsOverlayChosen();
                session.StreamSettingsChanged();
            }

            Route();
        });

    /// <summary>Erases everything remembered about one display (what answered <see cref="Forget"/>).</summary>
    private void Erase(InstallationId display)
    {
        ports.KnownDisplays.Forget(display);
        ports.Settings.Remove(SettingsReset.EveryOf(display));
        // A primary pointing at an erased display is cleared, so no wait starts for it.
        if (ports.Settings.Read(ComputerSettings.PrimaryDisplay) == display)
        {
            ports.Settings.Write(ComputerSettings.PrimaryDisplay, null);
        }

        ports.Monitors.ForgetConnector(display);
    }

    /// <summary>Counts and logs a settings reset that happened.</summary>
    private void Recorded(SettingsResetScope scope, string line)
    {
        ports.Analytics.Record(new AnalyticsEvent.SettingsReset(scope));
        ports.Log.Write(LogLevel.Info, "settings", line);
    }

    /// <summary>Where on the Computer's shared desktop each display's window is, for drawing reports there.</summary>
    public IReadOnlyList<DisplayScreen> DisplayScreens()
    {
        var screens = new List<DisplayScreen>();
        foreach (var (_, name, monitor) in displayMonitors)
        {
            if (ports.Layout?.Bounds(monitor.Output) is { } bounds)
            {
                screens.Add(new DisplayScreen(name, bounds));
            }
        }

        return screens;
    }

    /// <summary>Which display's window shows the given Virtual Monitor, with its name.</summary>
    public (InstallationId Display, string Name)? DisplayOn(VirtualMonitorId monitor) =>
        displayMonitors.FirstOrDefault(noted => noted.Item3.Id == monitor) is var (display, name, found) && found is not null
            ? (display, name)
            : null;

    /// <summary>Keeps what each display's session is fixed on, whenever its report changes.</summary>
    private void NoteDisplayMonitors()
    {
        var held = new List<(InstallationId, string, VirtualMonitor)>();
        foreach (var report in reports.Values)
        {
            // Only displays with both a name and a monitor are kept.
            if (report?.Name is { } name && report.Monitor is { } monitor)
            {
                held.Add((report.Display, name, monitor));
            }
        }

        // Replaced whole, because DisplayOn and DisplayScreens read it off the mailbox.
        displayMonitors = held;
    }

    /// <summary>A setup that needs a released display is running: every session is told whether it holds.</summary>
    public void HoldPictureForSetup(bool holds) => mailbox.Post(() =>
    {
        // Only a change is logged, but every session is told each time.
        if (holds != setupHolds)
        {
            ports.Log.Write(LogLevel.Info, "session",
                holds ? "Automatic connection held: the setup is running" : "Automatic connection no longer held by the setup");
        }

        setupHolds = holds;
        Each(session => session.SetupHoldChanged(holds));
    });

    /// <summary>Whether the sign-in screen is on, or whether the Host can show it, changed.</summary>
    public event Action? SignInScreenChanged;

    /// <summary>Whether this PC's Displays show secure screens changed.</summary>
    public event Action? SecureScreensChanged;

    /// <inheritdoc />
    public bool ShowsSignInScreen => ports.Settings.Read(ComputerSettings.ShowsSignInScreen);

    /// <summary>Whether this PC's Displays hold a secure screen, from a PC with Pro while the sign-in screen is on.</summary>
    public bool ShowsSecureScreens => showsSecureScreens;

    /// <summary>Whether the sign-in screen is switched on and the Host service cannot show it.</summary>
    public bool IsHostUnavailable => isHostUnavailable && ShowsSignInScreen;

    /// <inheritdoc />
    public void SetShowsSignInScreen(bool isOn)
    {
        // Switching to the same state does nothing, not even a republish.
        if (ShowsSignInScreen == isOn)
        {
            return;
        }

        ports.Settings.Write(ComputerSettings.ShowsSignInScreen, isOn);
        ports.Analytics.Record(new AnalyticsEvent.SignInScreenSwitched(isOn));
        if (isOn)
        {
            isHostUnavailable = false; // an old answer must not hide the screen again before the service is seen
        }

        SignInScreenChanged?.Invoke();
        mailbox.Post(SignInScreenSwitched);
        CheckHost(); // after the switch, so a service started anew finds the new setting
    }

    /// <summary>Makes sure the Host service runs, once the sign-in screen is switched on and shows the result.</summary>
    public void CheckHost()
    {
        // The service is checked only when there is one and the sign-in screen is on.
        var host = ports.HostService;
        if (host is not null && ShowsSignInScreen)
        {
            // Off the mailbox thread: starting the service waits on Windows, and connections must not.
            ports.Clock.Schedule(TimeSpan.Zero, () => CheckHost(host));
        }
    }

    /// <summary>Starts a stopped Host service, and reports whether it cannot run; a stopping one is left alone.</summary>
    private void CheckHost(IHostService host)
    {
        var state = host.State;
        // A stopping service is left alone: starting it now could fail, and whatever it reports
        // next is taken as it comes.
        if (state == HostServiceState.Stopping)
        {
            return;
        }

        // Any state other than running or stopped counts as unavailable. A stopped service counts
        // as unavailable if it fails to start.
        var unavailable = state switch
        {
            HostServiceState.Running => false,
            HostServiceState.Stopped => !host.Start(),
            _ => true,
        };
        if (state != HostServiceState.Running)
        {
            ports.Log.Write(LogLevel.Warning, "session",
                unavailable ? $"The Host service cannot run ({state}): nothing shows before sign-in"
                    : "The Host service was stopped and is started again");
        }

        ShowHostUnavailable(unavailable);
    }

    private void ShowHostUnavailable(bool isUnavailable)
    {
        // The event fires only on a change.
        if (isHostUnavailable != isUnavailable)
        {
            isHostUnavailable = isUnavailable;
            SignInScreenChanged?.Invoke(); // to display the hint over the switch
        }
    }

    /// <summary>After an account change: secure screens follow it, and the console is published again when the signed entitlement changed.</summary>
    private void SignInScreenFollowsAccount(SignedEntitlement? previous)
    {
        // A newly lost right to secure screens ends desktop control before the displays redial.
        if (FollowSignInScreen() && !showsSecureScreens)
        {
            desktop?.EndControl(DesktopControlEndReason.ScreenLocked);
            RedialForSecureScreens();
        }

        if (entitlement?.Signed != previous)
        {
            PublishConsole();
        }
    }

    private void SignInScreenSwitched()
    {
        if (FollowSignInScreen())
        {
            RedialForSecureScreens();
        }

        PublishConsole();
    }

    /// <summary>Follows whether secure screens may show, and returns whether that changed.</summary>
    private bool FollowSignInScreen()
    {
        // Secure screens show only outside the Host, with Pro allowed and the sign-in screen on.
        var shows = !inHost && proFeatures == ProFeatureState.Allowed && ShowsSignInScreen;
        if (shows == showsSecureScreens)
        {
            return false;
        }

        showsSecureScreens = shows;
        SecureScreensChanged?.Invoke();
        ports.Log.Write(LogLevel.Info, "session", shows
            ? "This PC's secure screens show on its Displays: Pro is allowed and the sign-in screen is on"
            : "This PC's secure screens stay off its Displays: Pro is not allowed or the sign-in screen is off");
        return true;
    }

    /// <summary>Every connection redials, so the change starts with the next screen.</summary>
    private void RedialForSecureScreens() => Each(session => session.ChangeSecurity());

    /// <summary>Starts a smoothness check on a display, unless another display's check is under way.</summary>
    public void CheckSmoothness(InstallationId display) => mailbox.Post(() =>
    {
        // Only one check runs at a time; the same display may ask again while its own check is
        // running.
        if (checking is ({ } checkedDisplay, _) && checkedDisplay != display)
        {
            ports.Log.Write(LogLevel.Info, "statistics",
                $"The smoothness check of {display} waits until the one of {checkedDisplay} ends");
            return;
        }

        if (sessions.GetValueOrDefault(display) is not { } session)
        {
            return;
        }

        // Marked as pending, not running, until the display answers that it started.
        checking ??= (display, false);
        session.CheckSmoothness(Cable(display), started => mailbox.Post(() =>
            SmoothnessCheckAnswered(display, started)));
        Publish();
    });

    /// <summary>Stops that display's smoothness check.</summary>
    public void StopSmoothnessCheck(InstallationId display, int? run) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.StopSmoothnessCheck(run));

    /// <summary>That check's pattern is shown on a display's window.</summary>
    public void SmoothnessPatternShown(InstallationId display, int run) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.SmoothnessPatternShown(run));

    /// <summary>A display could not put that pattern up.</summary>
    public void SmoothnessPatternUnavailable(InstallationId display, int run) =>
        mailbox.Post(() => sessions.GetValueOrDefault(display)?.SmoothnessPatternUnavailable(run));

    /// <summary>Shares that display's last finished smoothness result.</summary>
    public Task ShareSmoothnessResult(InstallationId display) => AnswerSmoothnessShare(display, true);

    /// <summary>Shares or declines the finished smoothness result a display shows.</summary>
    public async Task AnswerSmoothnessShare(InstallationId display, bool shares)
    {
        var sent = Task.CompletedTask;
        await mailbox.Run(() =>
        {
            if (ShownResult(display) is not { } result || sharing is null)
            {
                return; // nothing to share, or no way to share it
            }

            if (shares)
            {
                sent = sharing.Share(display, result);
            }
            else
            {
                sharing.Decline(display, result.Id);
            }

            Publish();
        }).ConfigureAwait(false);
        await sent.ConfigureAwait(false);
    }

    /// <summary>The one finished result a display is showing the smoothness check of, null when there is none.</summary>
    private FinishedSmoothness? ShownResult(InstallationId display) =>
        reports.GetValueOrDefault(display) is { Smoothness.State: SmoothnessCheckState.Finished,
            Shareable: { } result }
            ? result
            : null;

    /// <summary>A display answered whether its smoothness check started.</summary>
    private void SmoothnessCheckAnswered(InstallationId display, bool started)
    {
        if (checking is ({ } checkedDisplay, _) && checkedDisplay == display)
        {
            // A refused start clears the slot at once.
            checking = started ? (display, true) : null;
            Publish();
        }
    }

    /// <summary>Hands a finished check to sharing, and ends a running check once its pattern is gone.</summary>
    private void FollowSmoothnessCheck(SessionReport report)
    {
        if (report.Smoothness?.State is SmoothnessCheckState.Finished finished)
        {
            sharing?.Finished(report.Display, finished.ResultId);
        }

        // A running check ends when its pattern leaves the report.
        if (checking is ({ } checkedDisplay, true) && checkedDisplay == report.Display && report.Pattern is null)
        {
            checking = null;
        }
    }

    /// <summary>The cable the displayed picture travels over right now, the one a check carries a speed for.</summary>
    private SmoothnessCable Cable(InstallationId display) =>
        routes.GetValueOrDefault(display)?.IsTouchDisplay == true ? SmoothnessCable.Unavailable
        : SmoothnessPolicy.Cable(
            paths.TryGetValue(display, out var facts) && facts.Facts.Sightings.Any(
                link => link.Kind == LinkKind.Thunderbolt && link.IsLive),
            ComputerSettings.LinkPreferences(ports.Settings, display));

    /// <summary>The display's smoothness, with the share state of its finished result and whether a check can start.</summary>
    private DisplaySmoothness? Smoothness(SessionReport? report)
    {
        if (report?.Smoothness is not { } kept)
        {
            return null;
        }

        var share = kept.State is SmoothnessCheckState.Finished finished
            ? sharing?.StateOf(report.Display, finished.ResultId)
            : null;
        // A display cannot start a check while another display's check holds the slot.
        var checkRunning = checking is ({ } checkedDisplay, _) && checkedDisplay != report.Display;
        return kept with { CanCheck = kept.CanCheck && !checkRunning, Share = share };
    }

    /// <summary>The connections' readouts, each time one of them changes.</summary>
    public event Action<IReadOnlyDictionary<InstallationId, StreamReadout>>? ReadoutsChanged;

    /// <summary>
    /// Takes one statistics reading on every connected session, and every fifth reading writes this
    /// Computer's statistics lines. Runs on the mailbox thread.
    /// </summary>
    private void ReadStatistics()
    {
        // True on every fifth reading: readings 5, 10, 15.
        var logs = ++readings % ReadingsPerLogLine == 0;
        foreach (var id in ConnectedDisplays())
        {
            sessions.GetValueOrDefault(id)?.ReadStreamStatistics(logs);
        }

        if (logs)
        {
            sound?.WriteStatisticsLines();
            camera?.WriteStatisticsLines();
        }

        FollowStatistics();
    }

    /// <summary>Keeps each connection's readout, and reports it when it changes.</summary>
    private void OnReadout(InstallationId display, StreamReadout? readout)
    {
        if (readouts.GetValueOrDefault(display) == readout)
        {
            return;
        }

        if (readout is null)
        {
            readouts.Remove(display);
        }
        else
        {
            readouts[display] = readout;
        }

        // A copy is sent, so listeners never see later changes.
        ReadoutsChanged?.Invoke(new Dictionary<InstallationId, StreamReadout>(readouts));
    }

    /// <summary>Which displays are connected, taken under the lock.</summary>
    private List<InstallationId> ConnectedDisplays()
    {
        lock (connected)
        {
            return connected.ToList();
        }
    }

    /// <summary>Counts every display newly offered the cable: one event per display while the offer stands.</summary>
    private void NoteCableOffers(IReadOnlyList<DisplayStatus> rows)
    {
        // Offers that ended are dropped first, so a display offered again counts once more.
        offeredCables.IntersectWith(rows.Where(row => row.OffersCable).Select(row => row.Id));
        // Add returns true only for a new entry, so each display counts once per offer.
        foreach (var row in rows.Where(row => row.OffersCable && offeredCables.Add(row.Id)))
        {
            ports.Analytics.Record(new AnalyticsEvent.AttentionRaised(AttentionKind.CableAvailable));
        }
    }

    /// <summary>Sends the current rows to the board, in the menu's order.</summary>
    private void Publish()
    {
        // Known displays, listed sessions and displays the Host shows each get a row; Row drops
        // any with no name.
        var rows = DisplayMenuOrder.OrderByMenu(known.Keys
            .Union(reports.Where(entry => IsListed(entry.Key, entry.Value.Status.Phase)).Select(entry => entry.Key))
            .Union(hostShows.Keys)
            .Select(Row)
            .OfType<DisplayStatus>(), row => row.Name).ToList();
        // A display is nearby only if it is unknown and has no row.
        var nearby = discovered
            .Where(display => !known.ContainsKey(display.Id)
                              && rows.All(row => row.Id != display.Id))
            .Select(display => new NearbyDisplay(display.Id, display.Name, display.IsTouchDisplay))
            .ToList();
        var icon = NotificationAreaIcon.For(rows.Select(row => row.Session).ToList(), block);
        // Noted here, because every publish follows a report change.
        NoteDisplayMonitors();
        NoteCableOffers(rows);
        board.Publish(new ComputerStatus(rows, nearby, block, entitlement, icon,
            isAsleep, reports.Values.FirstOrDefault(report => report.Pattern is not null)?.Pattern,
            proFeatures, links.IPv6OffAdapter));
        LogDisplays(rows, nearby);
    }

    /// <summary>
    /// Whether a session that is not known gets a row: one that is trying, or one whose start failed while
    /// discovery still sees its display.
    /// </summary>
    private bool IsListed(InstallationId id, ComputerSessionPhase phase) =>
        phase.IsTrying || phase is ComputerSessionPhase.Idle { Reason: IdleReason.StartFailed }
        && discovered.Any(display => display.Id == id);

    /// <summary>Logs the rows and the nearby displays, whenever that changes.</summary>
    private void LogDisplays(IReadOnlyList<DisplayStatus> rows, IReadOnlyList<NearbyDisplay> nearby)
    {
        var line = string.Join(", ", rows.Select(row => $"{row.Id} {row.Session.Phase.GetType().Name}")
            .Concat(nearby.Select(display => $"{display.Id} nearby")));
        // Logged only when the line changes.
        if (line != loggedDisplays)
        {
            loggedDisplays = line;
            ports.Log.Write(LogLevel.Info, "status", line.Length > 0 ? line : "No Displays");
        }
    }

    private DisplayStatus? Row(InstallationId id)
    {
        var report = reports.GetValueOrDefault(id);
        var record = known.GetValueOrDefault(id);
        var seen = discovered.FirstOrDefault(display => display.Id == id);
        var hosted = hostShows.GetValueOrDefault(id);

        var name = report?.Name ?? record?.Name ?? seen?.Name ?? hosted?.Name;
        if (name is null)
        {
            return null;
        }

        var status = WithCableHints(id, report?.Status ?? new ComputerSessionStatus(
            new ComputerSessionPhase.Idle(new IdleReason.NotStarted()), false, null, false));
        // A display with no connection of its own that shows the Host's picture is shown as
        // connected.
        if (!status.Phase.IsConnected && (hosted is not null || report?.ShowsHostPicture == true))
        {
            // A session with no link of its own showing the Host's window: both pictures are the one
            // picture of this Computer.
            status = new ComputerSessionStatus(new ComputerSessionPhase.Connected(HostPicture(id, report, hosted)),
                false, null, false);
        }

        return new DisplayStatus(id, name, status, DisplayRowStatus.From(status, block),
            report?.Quality, report?.SpeedTest ?? new SpeedTestState.NotTested(), report?.EncoderOutcome,
            Smoothness(report), report?.Brightness, report?.WifiStutters == true,
            DisplayFacts.DeviceOf(seen?.DeviceKind ?? record?.DeviceKind),
            report?.Version, report?.Encoding, report?.Tools ?? DisplayTools.None, CableOffered(id),
            IPv6OffOnTheWay(seen));
    }

    /// <summary>The picture a display is showing, while it has no link of its own to connect over at all.</summary>
    private ConnectedDetails HostPicture(InstallationId id, SessionReport? report, ConsoleDisplay? hosted)
    {
        var link = report?.Path?.Kind
                   ?? routes.GetValueOrDefault(id)?.Interface.Kind
                   ?? hosted?.Measurements.MaxBy(measurement => measurement.MeasuredAt)?.Link
                   ?? LinkKind.Unknown;
        var quality = report?.Quality?.Effective
                      ?? report?.Quality?.Requested
                      ?? (hosted?.Qualities.TryGetValue(link, out var remembered) == true
                          ? remembered
                          : QualityPolicy.ProvisionalLevel(link));
        return new ConnectedDetails(link, quality, IsEncrypted: false, false, false); // a picture, not a connection
    }

    /// <summary>
    /// Where IPv6 is off on the way to this display: on the display itself, unless it dials over IPv4, or
    /// else on this PC's adapter.
    /// </summary>
    private IPv6Off? IPv6OffOnTheWay(DiscoveredDisplay? seen)
    {
        // With IPv6 off on the display, it is reported there only if no candidate link allows
        // IPv4; otherwise the adapter is reported, if it has IPv6 off.
        if (seen is not { IsIPv6Off: true } || DialsOverIPv4(seen.Id))
        {
            return links.IPv6OffAdapter is { } adapter ? new IPv6Off.OnAdapter(adapter) : null;
        }

        return new IPv6Off.OnDisplay();
    }

    /// <summary>Whether any of this display's candidate links allows IPv4.</summary>
    private bool DialsOverIPv4(InstallationId id) =>
        paths.TryGetValue(id, out var found)
        && LinkChoicePolicy.Candidates(found.Facts, found.Preferences).Any(
            link => AddressFamilyPolicy.AllowsIPv4(link.Kind));

    public void ChooseFrameRateCap(InstallationId display, FrameRateCap cap) =>
        ChangeStreamSetting(display, () =>
        {
            ports.Settings.Write(ComputerSettings.FrameRateCap(display), cap);
            ports.Analytics.Record(new AnalyticsEvent.FrameRateCapChanged(cap));
        });

    public void ChooseBitRateLimit(InstallationId display, BitRate? limit) =>
        ChangeStreamSetting(display, () =>
        {
            ports.Settings.Write(ComputerSettings.BitRateLimit(display), limit);
            ports.Analytics.Record(new AnalyticsEvent.BitRateLimitChanged(limit is null));
        });

    public void ChooseLowLatency(InstallationId display, bool lowLatency) =>
        ChangeStreamSetting(display, () =>
        {
            ports.Settings.Write(ComputerSettings.LowLatency(display), lowLatency);
            ports.Analytics.Record(new AnalyticsEvent.LowLatencyChanged(lowLatency));
        });

    /// <summary>The person wants to connect a trusted display again after a changed one locked it out of there.</summary>
    public void TrustAgain(InstallationId display) => mailbox.Post(() =>
    {
        // A display that was not locked out does nothing.
        if (!trust.Untrust(display))
        {
            return;
        }

        ports.Analytics.Record(new AnalyticsEvent.TrustReset(TrustResetScope.One));
        ports.Log.Write(LogLevel.Info, "trust", $"The person trusts {display} again");
        Session(display).Connect(ConnectOrigin.User);
    });

    /// <summary>The person forgets every display it trusted, so each one is trusted again from its very next connection.</summary>
    public Task ForgetTrustedDisplays() => mailbox.Run(() =>
    {
        trust.ForgetAll();
        ports.Analytics.Record(new AnalyticsEvent.TrustReset(TrustResetScope.All));
        ports.Log.Write(LogLevel.Info, "trust", "The person forgot every trusted Display");
    });

    /// <summary>From now on every connection this app opens runs over TLS; displays reconnect on their own.</summary>
    public Task ChangeEncryption(bool encrypts) => RedialAfter(() =>
        ports.Settings.Write(ComputerSettings.EncryptConnections, encrypts));

    /// <summary>
    /// Applies a change to this app's security settings on the mailbox thread, then has every session
    /// redial and waits for all of them.
    /// </summary>
    private async Task RedialAfter(Action change)
    {
        var redials = new List<Task>();
        await mailbox.Run(() =>
        {
            change();
            // Every session redials after the change, so each starts on the new settings.
            redials.AddRange(sessions.Values.Select(session => session.ChangeSecurity()));
        }).ConfigureAwait(false);
        await Task.WhenAll(redials).ConfigureAwait(false);
    }
}
