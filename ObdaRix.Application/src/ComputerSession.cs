using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ObdaRix.Application;

/// <summary>
/// One Display, one program's worth of work on the other end: discovery, link selection,
/// handshake, session protection, settings, reconnection, and the console's own facts.
/// </summary>
/// <remarks>
/// Every method is called on the loop; <see cref="Post"/> is the way in from other threads.
/// </remarks>
internal sealed partial class ComputerSession
{
    // What the panel last reported, and the adjustment this computer is making to it.
    private PanelBrightness? reportedBrightness;
    private AdjustmentPacing<PanelBrightness>? brightnessAdjustment;

    private int attempt = 1;
    private EngineSession? connection;
    private SealMode dialSeal = SealMode.None;
    private LinkKind dialledLink;
    private bool isEncrypted;

    /// <summary>What the talking end has heard from the Display, to judge it gone quiet by.</summary>
    private MonotonicInstant lastHeard;

    // The Host holds the display session until it releases it to this one.
    private bool isHeldByHost;
    private bool continuesHostPicture;

    // The console's facts: locked, elsewhere, display off.
    private ConsoleState console;

    // Windows blocks the capture of the locked PC; the capture helper takes it over.
    private bool isCaptureBlocked;

    // Told once per change.
    private bool isLockTold, isScreenSleepTold;
    private (EngineStream Stream, ConsoleFailureCause? Cause)? helper;

    private bool greetedOnConnection;

    private long framesCaptured, framesReplaced;

    private bool awaitsCameraAnswer;
    private readonly InstallationId id;
    private readonly ComputerPorts ports;
    private readonly TrustedDisplays trust;
    private readonly SessionHooks hooks;
    private readonly SerialMailbox mailbox;
    private readonly MailboxTimers<SessionTimer> timers;
    private SessionReport lastReport;
    private SessionStage stage;
    private bool searchExpired;
    private bool waitingForWake;
    private bool accessBlocked;
    private bool sleeping;
    private bool isForgotten;
    private bool hasQuit;
    private KnownDisplay? record;
    private DisplayRoute? route;
    private string name;
    private MonotonicInstant attemptStartedAt;
    private MonotonicInstant? connectedAt;
    private bool hasConnected;
    private MonotonicInstant? graceSince;
    private int refusalsInRow;
    private const double Millionths = 1e6;
    private IDisposable cursorWatch;
    private CursorSprite cursorSprite;
    private CursorSample? cursorSample;
    private long cursorSequence;
    private EncoderRecheck encoderRecheck;
    private FilesPicture filesPicture;
    private StreamStatistics filesBeatBase;
    private bool setupHolds;
    private bool waitsForPrimary;
    private (EngineSession, bool)? toldKeyboardMouse;
    private bool hasLoggedRefusedKeyboardMouse;
    private const int MaximumModes = 32;
    private VirtualMonitor? monitor;
    private IReadOnlyList<PixelSize> monitorSizes;
    private int preferredMode;
    private int monitorWaits;
    private int joinError;
    private const int TrailLength = 8;
    private string monitorFailure;
    private int unansweredDials;
    private LinkKind unansweredLink;
    private PathDial? path;
    private int dials;
    private DisplayRoute? dialledRoute;
    private LinkInterface ridden;
    private DisplayFacts? display;
    private ResolvedQuality quality;
    private QualityLevel? runningLevel;
    private QualityChangeCause? qualityChangeCause;
    private EngineStream? stream;
    private StreamProfile profile;
    private StreamConfig? streamConfig;
    private uint generation;
    private bool accepted;
    private int captureFailures;
    private int? wakePort;
    private MonotonicInstant connectionOpenedAt;
    private bool displayAskedToSleep;
    private MonotonicInstant? wakePatienceUntil;
    private (EngineSession, MonotonicInstant)? lastWakeRequest;
    private (EncoderRasterLadder, CodecKind?)? encoderFailureUndo;
    private bool movingRenderer;
    private int refusedMoves;
    private GpuAdapter? movedTo;
    private GpuAdapter? pinnedRenderer;
    private bool monitorShowed;
    private bool dialShowsSecureScreens;
    private List<TaskCompletionSource> redialWaiters;
    private SlowdownDetector slowdown;
    private (StreamRun, StreamStatistics)? slowdownBaseline;
    private readonly SmoothnessCheck smoothness;
    private LinkMeasurement measurement;
    private LinkMeasurement readingBesideRaw;
    private bool testBesidePictureDue;
    private bool rawConfirmed;
    private StreamStatisticsMemory statisticsMemory;
    private (StreamStatistics Statistics, ProcessUsage Usage, MonotonicInstant Opened)? lineOpened;
    private SpeedTestRun speedTest;
    private int nextTest;
    private bool testBesideRaw;
    private SpeedTestState replacedByPersonTest;
    private bool personTestWaiting;
    private bool holdsPicture;
    private bool tilesFailed;
    private bool withdrawnByDisplay;
    private EncoderOutcome encoderOutcome;
    private (EngineStream?, CodecKind?) notedTileRole;
    private readonly DisplayInput input;
    private readonly KeyboardTyping typing;
    private bool isPinnedControl;
    private bool hasLoggedUnpinnedInput;
    private bool isAway;
    private EngineSession? settingsSentOn;
    private byte[] sentSettings;
    private bool isProAllowed;

    /// <summary>Arms the next activity report, on whole intervals since the connection opened.</summary>
    private void FollowActivity(long lastTick = 0)
    {
        if (connectedAt is not { } since) return;

        var interval = SessionTimings.ActivityInterval.Ticks;
        var elapsed = (ports.Clock.Now - since).Ticks;
        // The next report falls on the first whole interval past both the last reported tick and
        // the time already elapsed. With an interval of 60s and 150s elapsed, 150/60 is 2, so tick
        // 3 is armed 30s out; the Max keeps a late timer from reporting the same tick twice.
        var tick = Math.Max(lastTick, elapsed / interval) + 1;
        timers.Arm(SessionTimer.Activity, TimeSpan.FromTicks(tick * interval - elapsed), () => RecordActivity(tick));
    }

    /// <summary>Reports the streaming connection as active, then arms the next report.</summary>
    private void RecordActivity(long tick)
    {
        if (stage != SessionStage.Streaming || connectedAt is not { } since) return;

        var lasted = ports.Clock.Now - since;
        // The reported length is never shorter than the tick's own due time, so a timer that fires
        // a little early still lands in the bucket for its interval.
        var due = TimeSpan.FromTicks(tick * SessionTimings.ActivityInterval.Ticks);
        ports.Analytics.Record(new AnalyticsEvent.ComputerSessionActive(
            display?.Link ?? default,
            runningLevel.GetValueOrDefault(),
            AnalyticsBuckets.Length(lasted > due ? lasted : due),
            isEncrypted));
        // Passing the tick on keeps the schedule on whole intervals from the connection's opening,
        // whatever the delay in firing.
        FollowActivity(tick);
    }

    /// <summary>Notes a control dial that fell back to IPv4, and why.</summary>
    private void NoteAddressFamily(DisplayRoute dialled, ControlOpened opened)
    {
        var fallback = opened.IPv4Fallback;
        // A Display that offered no IPv6 address left only IPv4 to dial, even when the dial itself
        // reports no fallback; that case is counted under its own reason.
        if (fallback is null && dialled.IPv6 is null) fallback = IPv4FallbackReason.NoLinkLocalAddress;
        if (fallback is not { } reason) return;

        var link = dialled.Interface.Kind;
        ports.Log.Write(LogLevel.Info, "session", $"Dial of control over {EnumToken.Of(link)} used IPv4: {Why(reason)}");
        ports.Analytics.Record(new AnalyticsEvent.IPv4FallbackUsed(link, reason));
    }

    /// <summary>
    /// Every fallback reason needs a wording here; a value outside these three throws rather than
    /// logging nothing.
    /// </summary>
    private static string Why(IPv4FallbackReason reason) => reason switch
    {
        IPv4FallbackReason.LinkLocalSilent => "link-local gave no answer in time",
        IPv4FallbackReason.LinkLocalFailed => "link-local failed first",
        IPv4FallbackReason.NoLinkLocalAddress => "the Display gave no link-local address",
        _ => throw new ArgumentOutOfRangeException(nameof(reason), reason, null),
    };

    /// <summary>Asks the panel for a brightness; nothing happens until the panel has reported its own.</summary>
    public void ChooseBrightness(PanelBrightness level) =>
        Post(() => OnChooseBrightness(level));

    /// <returns>
    /// Where the adjustment stands now: the panel's answer once it speaks, moving through what
    /// this computer has asked for while it is being made.
    /// </returns>
    private PanelBrightness? ShownBrightness =>
        reportedBrightness is null ? null : brightnessAdjustment?.Chosen ?? reportedBrightness;

    private void OnBrightnessState(BrightnessState state) =>
        reportedBrightness = state.LevelMillionths is { } reported ? new(reported) : null;

    private void OnChooseBrightness(PanelBrightness level)
    {
        // The state has not arrived: the panel speaks to no one right now.
        if (reportedBrightness is null) return;

        // One pacing object lives for the whole adjustment; later choices feed the same run so the
        // requests are paced rather than sent on every move.
        brightnessAdjustment ??= new();
        SendBrightness(brightnessAdjustment.Choose(level, ports.Clock.Now));
        ArmBrightnessWake();
    }

    /// <summary>
    /// The pacing's moment: sends what is due, and ends the adjustment once it has settled.
    /// </summary>
    private void OnBrightnessWake()
    {
        if (brightnessAdjustment is not { } adjustment) return;

        var now = ports.Clock.Now;
        // The pacing may have nothing due at this moment, in which case nothing is sent.
        SendBrightness(adjustment.SendDue(now)); // settled runs have nothing left to ask

        // The adjustment is counted once, when it settles, not on each request sent.
        if (adjustment.IsSettled(now)) EndBrightnessAdjustment();
        else ArmBrightnessWake();
    }

    private void EndBrightnessAdjustment()
    {
        brightnessAdjustment = null;
        ports.Analytics.Record(new AnalyticsEvent.DisplayBrightnessAdjusted());
    }

    private void ArmBrightnessWake()
    {
        if (brightnessAdjustment?.NextWake is { } wake)
            timers.Arm(SessionTimer.Brightness, wake - ports.Clock.Now, OnBrightnessWake);
    }

    private void SendBrightness(PanelBrightness? level)
    {
        // Requests stop the moment the report is cleared, even if a paced value is still due.
        if (level is { } rounded && reportedBrightness is not null)
            Send(new BrightnessRequest(rounded.Millionths));
    }

    /// <summary>
    /// Asks to start dialling, unless a dial is already under way.
    /// </summary>
    private void OnConnect(ConnectOrigin requested)
    {
        if (hasQuit) return;

        // A panel asking again is the opposite of opting out.
        if (requested == ConnectOrigin.User && record is { OptedOutOfAutomaticConnection: true } marked)
            SaveRecord(marked with { OptedOutOfAutomaticConnection = false });

        // Already dialling or connected: each origin wants the dial that is already happening,
        // unless a chosen connect finds the connection waiting out its grace, which starts afresh.
        if (stage != SessionStage.Idle && !waitingForWake)
        {
            // A chosen connect during a grace period ends the lost connection outright and dials
            // afresh rather than waiting out the grace.
            if (requested == ConnectOrigin.User && graceSince is not null)
            {
                RecordSummary(SessionEndCause.ConnectionLost);
                Teardown(false);
            }
            else
            {
                // A watching origin never overwrites one already recorded, so a chosen or other
                // explicit origin is kept for the dial under way.
                origin = requested == ConnectOrigin.Watching ? origin : requested;
                return;
            }
        }

        Begin(requested, wake: false);
    }

    /// <summary>
    /// Starts a dial: finds the Display, and keeps dialling until it connects or the search
    /// window ends; a wake dial waits for the redial first.
    /// </summary>
    private void Begin(ConnectOrigin requested, bool wake)
    {
        origin = requested;
        searchExpired = false;
        waitingForWake = wake;
        attemptStartedAt = ports.Clock.Now;
        refusalsInRow = 0;
        stage = SessionStage.Searching;
        // The search window runs from the start of the dial; when it ends without a route or
        // connection, the session goes idle as not found.
        timers.Arm(SessionTimer.Search, SessionTimings.SearchLimit, OnSearchLimit);

        // A wake dial waits a redial delay before its first try instead of dialling at once.
        if (wake) ScheduleRedial();
        else TryDial();
    }

    /// <summary>The search window ended without a connection.</summary>
    private void OnSearchLimit()
    {
        searchExpired = true;
        if (stage == SessionStage.Searching && connection is null && route is null)
        {
            // While a grace period or a wake is running, the search window ending does not end the
            // session; those have their own end.
            if (graceSince is null && !waitingForWake)
            {
                ports.Analytics.Record(new AnalyticsEvent.DisplayNotFound());
                ports.Log.Write(LogLevel.Info, "session", $"{id} not found; {hooks.PathSummary(id)}; discovery knows {KnownByDiscovery()}");
                Teardown(false);
                // Teardown runs first, and the stage and idle reason are set after it so the
                // teardown cannot overwrite them.
                stage = SessionStage.Idle;
                idleReason = new IdleReason.NotFound();
            }
        }
    }

    /// <summary>
    /// What Discovery has heard, for the log.
    /// </summary>
    private string KnownByDiscovery()
    {
        var displays = hooks.Discovered();
        return displays.Count == 0
            ? "no Display"
            : string.Join(", ", displays.Select(display => $"{display.Id} (protocol {display.ProtocolVersion?.ToString() ?? "unknown"}, {display.Endpoints.Count} addresses)"));
    }

    private void OnRouteChanged(DisplayRoute? newRoute)
    {
        route = newRoute;
        FollowRouteForUnanswered(newRoute);
        // A new route dials at once unless a redial is already pending, which then picks up the
        // route when it fires.
        if (newRoute is not null && !timers.IsArmed(SessionTimer.Redial)) TryDial();
    }

    /// <summary>One dial over the known route.</summary>
    private void TryDial()
    {
        // Only one connection at a time; a dial is skipped while blocked, sleeping or without a
        // route.
        if (stage == SessionStage.Idle || this.connection is not null || accessBlocked || sleeping
            || route is not { } dialTarget) return;
        if (trust.IsUnreadable) { Fail(SessionFailure.SecureStorageUnavailable); return; }
        var seal = SealFor(dialTarget);
        // Each dial gets a fresh attempt number so events from an older connection can be told
        // apart and ignored.
        attempt = ++dials;
        var dial = DialTo(dialTarget, seal);
        var connection = ports.Connections.Open(dial, new ConnectionEvents(this, attempt));
        // A connection that could not even be opened is retried after the redial delay.
        if (connection is null) { ScheduleRedial(); return; }
        this.connection = connection;
        connectionOpenedAt = ports.Clock.Now;
        dialSeal = seal;
        dialShowsSecureScreens = dial.ShowsSecureScreens;
        dialledLink = dialTarget.Interface.Kind;
        dialledRoute = dialTarget;
        stage = SessionStage.Dialing;
        // Dialing is only the stage until the deadline; an unanswered dial is given up by the
        // deadline timer.
        timers.Arm(SessionTimer.DialDeadline, SessionTimings.DialDeadline, DialDeadlinePassed);
    }

    /// <summary>
    /// The dial died before any answer. Attributed to the link it rode, so the dial can fall
    /// to another.
    /// </summary>
    private void DialFailed()
    {
        hooks.LinkFailed(dialledLink);
        LoseConnection(refused: false);
    }

    private void ScheduleRedial() =>
        timers.Arm(SessionTimer.Redial, SessionTimings.RedialDelay, TryDial);

    private void OnClosed(ConnectionClose close)
    {
        // The stage is read before the connection is forgotten, since forgetting may change it.
        var wasDialing = stage == SessionStage.Dialing;
        connection = null;
        ForgetConnection();
        if (wasDialing) DialClosed(close);

        switch (close.Reason)
        {
            case ConnectionCloseReason.EncryptionRequired:
                // The Display insists on the protected mode: dial again with it.
                trust.RequireEncryption(id);
                // The Display's demand for encryption is stored first so the next dial picks the
                // protected seal.
                TryDial();
                return;
            case ConnectionCloseReason.Untrusted:
                Fail(SessionFailure.DisplayIdentityChanged);
                return;
            case ConnectionCloseReason.VerificationFailed:
                Fail(SessionFailure.EncryptionFailed);
                return;
        }

        OnLoss(close.WasRefused);
    }

    private void LoseConnection(bool refused)
    {
        DropConnection();
        OnLoss(refused);
    }

    /// <summary>
    /// A lost connection: an away or darkened Display is treated as asleep; otherwise a
    /// connection that had been up waits out its grace while the dial goes on.
    /// </summary>
    /// <param name="refused">Whether the connection died on a refusal by the Display.</param>
    private void OnLoss(bool refused)
    {
        // An away Display, or one that can be woken from dark and dropped without refusal outside
        // a grace period, is treated as asleep and woken rather than redialled.
        if (isAway || BearsDarkWake && !refused && graceSince is null) { DisplaySlept(); return; }

        // Only refusals in a row count; any other loss resets the count to zero.
        refusalsInRow = refused ? refusalsInRow + 1 : 0;

        if (hasConnected)
        {
            StartGrace(SessionEndCause.ConnectionLost, false);
            // Three refusals running end the session even while the grace period would still allow
            // more dials.
            if (refusalsInRow >= 3)
            {
                // Three straight refusals: the listener is gone, and the dial stops.
                End(SessionEndCause.DisplayQuit);
                return;
            }
        }
        // With no route the session is back to searching; with one it keeps dialling.
        stage = route is null ? SessionStage.Searching : SessionStage.Dialing;
        ScheduleRedial();
    }

    /// <summary>
    /// Starts the connection's grace once; the session ends with the given cause when it runs out.
    /// </summary>
    /// <param name="fresh">Starts the grace again even when one is already running.</param>
    private void StartGrace(SessionEndCause cause, bool fresh)
    {
        // An ongoing grace keeps its start time and cause unless a fresh start is asked for, so
        // repeated losses cannot extend it.
        if (graceSince is not null && !fresh) return;

        graceSince = ports.Clock.Now;
        graceCause = cause;
        // The timer reads the cause when it fires, so a grace restarted with a new cause ends with
        // that cause.
        timers.Arm(SessionTimer.Grace, SessionTimings.Grace, () => End(graceCause));
    }

    private void ArmBeat() =>
        timers.Arm(SessionTimer.Beat, SessionTimings.BeatInterval, OnBeat);

    /// <summary>
    /// The beat: watches for silence and sends the health beat while the connection stands.
    /// </summary>
    private void OnBeat()
    {
        if (connection is null) return;

        // A sleeping Display is not judged silent and gets no health beat, but the beat keeps
        // running for when it wakes.
        if (sleeping)
        {
            ArmBeat();
            return;
        }

        var now = ports.Clock.Now;
        // Just after a wake request, silence is tolerated until the patience time has passed.
        var settling = wakePatienceUntil is { } until && now < until;

        if (!isAway && !settling && now - lastHeard > SessionTimings.SilenceLimit)
        {
            ports.Log.Write(LogLevel.Info, "session", $"{id} fell silent; dialling again");
            LoseConnection(refused: false);
            return;
        }

        Send(HealthBeat());
        FollowTouchSettings();
        ArmBeat();
    }

    /// <summary>The Display said goodbye: the connection waits out its grace.</summary>
    private void OnDisplayGoodbye()
    {
        if (hasConnected) StartGrace(SessionEndCause.DisplayQuit, false);
    }

    private void OnDisplaySleep(SleepNotice notice)
    {
        if (notice.Reason == "away") { OnDisplayAway(); return; }

        // Only a display or system sleep is remembered for a wake; other reasons still end the
        // connection as slept.
        if (notice.Reason is "displaySleep" or "systemSleep") RememberToWake();
        DisplaySlept();
    }

    /// <summary>
    /// The Display put the screen away: end the connection and set about the wake.
    /// </summary>
    private void DisplaySlept()
    {
        End(SessionEndCause.DisplayAsleep);
        // The slept connection ends first; the new dial then starts as a watching wake dial.
        Begin(ConnectOrigin.Watching, wake: true);
    }

    /// <summary>
    /// Closes the connection, if there is one, and forgets it.
    /// </summary>
    private void DropConnection()
    {
        if (connection is { } open) { ports.Connections.Close(open); connection = null; }
        ForgetConnection();
    }

    /// <summary>What rode a connection for its whole life, for whichever drop ended it.</summary>
    private void ForgetWhatRodeTheConnection()
    {
        ForgetConnectionTests();
        ForgetInputConnection();
        hooks.Desktop?.Left(id);
        stream = null;
        accepted = false;
        kindsHeard.Clear();
        kindsDropped.Clear();
        greetedOnConnection = false;
        isScreenSleepTold = false;
        heldBeforeGreeting.Clear();
        awaitsCameraAnswer = false;
        ForgetBrightness();
    }

    private void FromEngine(int from, Action asLive, Action asPath, bool reported = true)
    {
        mailbox.Post(() =>
        {
            var open = connection;
            // Events carry the attempt they belong to: the current connection's go to the live
            // handler, the light dial's to the path handler, and those from a lost connection are
            // dropped.
            if (from == attempt && open is not null)
            {
                // An unreported change costs no publish while the same connection still stands.
                asLive();
                // An unreported change skips the publish only while the same connection is still
                // standing; if the handler replaced or dropped it, the change is published.
                if (!reported && connection == open) return;
            }
            else if (from == path?.Attempt) asPath();
            // else: a connection that lost, or the one that followed it — nothing here.

            Publish();
        });
    }

    /// <summary>The Host took the display session; release it when ready.</summary>
    public void HostHolds() => Post(() =>
    {
        isHeldByHost = true;
        setupHolds = false;
        ShowIfReleased();
    });

    /// <summary>The Host let go of the display session; show the stream.</summary>
    public void HostReleased() => Post(OnHostReleased);

    /// <summary>
    /// Ends the session as handed over to the Host; the farewell goes along only when the
    /// Display shares the secure screen.
    /// </summary>
    public Task HandToHost(PeerFarewell? handOver = null) => mailbox.Run(() =>
    {
        End(SessionEndCause.PeerHandedOver,
            display?.SharesSecureScreen == true ? handOver : null);
        Publish();
    });

    /// <summary>
    /// Asks the Host to release the display session it holds, and shows the picture anyway
    /// if the release never comes.
    /// </summary>
    private bool TakeFromHost()
    {
        // Once the virtual monitor exists the picture is already this session's, so nothing is
        // taken from the Host.
        if (!isHeldByHost || monitor is not null) return false;
        // The take request and its timer are sent once; later calls only set the stage again.
        if (!timers.IsArmed(SessionTimer.HostRelease))
        {
            ports.Log.Write(LogLevel.Info, "session", $"{id} is ready for the picture; the Host releases it");
            ports.ConsoleHost?.Take(new ConsoleTake(id, false));
            continuesHostPicture = true;

            // If the Host never answers, the picture starts anyway once the release limit passes.
            timers.Arm(SessionTimer.HostRelease, SessionTimings.HostRelease, () =>
            {
                ports.Log.Write(LogLevel.Warning, "session", $"The Host never released {id}; the picture starts all the same");
                OnHostReleased();
            });
        }

        stage = SessionStage.StartingPicture;
        return true;
    }

    /// <summary>The console's facts changed.</summary>
    public void ConsoleChanged(ConsoleState state) => Post(() =>
    {
        // A moved console leaves the helper's last answer behind.
        var consoleMoved = hooks.InHost
            ? state.Session != console.Session
            : state.IsLocked != console.IsLocked;
        if (consoleMoved) helper = null;

        console = state;
        // The blocked capture only lasts while locked; an unlocked PC captures on its own again.
        isCaptureBlocked &= state.IsLocked;     // a PC back without its lock is a PC with its own capture
        TellConsole();
        ShowIfReleased();
    });

    /// <summary>
    /// Windows blocked the capture of the locked PC: the capture helper takes over. On a
    /// secure panel, a silent helper gets one short wait before the panel is told.
    /// </summary>
    private void OnCaptureBlocked(EngineStream blocked)
    {
        // Only the current stream's first block on a locked PC counts; repeats and stale streams
        // are ignored.
        if (blocked != stream || !console.IsLocked || isCaptureBlocked) return;

        ports.Log.Write(LogLevel.Info, "session", $"Windows blocks the capture for {id} on the locked PC; the capture helper takes it over");
        isCaptureBlocked = true;
        // On a panel showing secure screens, the lock is held back for a short wait to give the
        // helper a chance to answer.
        if (dialShowsSecureScreens) timers.Arm(SessionTimer.HelperAnswer, SessionTimings.HelperAnswerLimit, TellConsole);
        TellConsole();
    }

    private void OnHelperChanged(EngineStream helped, ConsoleFailureCause? failure)
    {
        // A stale stream or an unchanged answer from the helper tells the panel nothing new.
        if (helped != stream || helper == (helped, failure)) return;

        ports.Log.Write(LogLevel.Warning, "session", failure is not { } helperFailure
            ? $"The capture helper shows {id}'s output"
            : $"The capture helper cannot show {id}'s output: {helperFailure}");
        helper = (helped, failure);
        TellConsole();
    }

    /// <summary>
    /// Tells the panel about the locked PC, once per change, over the connection and the
    /// light's own dial; once the lock lifts, the picture and the cursor are shown again.
    /// </summary>
    private void TellConsole()
    {
        // A helper answer for an earlier stream counts as no answer.
        var helping = helper is { Stream: var which } && which == stream ? helper : null;
        // A blocked capture counts as unhelped once the helper has failed, or has stayed silent
        // past its wait.
        var unhelped = isCaptureBlocked
            && (helping is { Cause: not null } || helping is null && !timers.IsArmed(SessionTimer.HelperAnswer));

        TellScreens();

        var lockShown = console.IsElsewhere && !hooks.InHost
            || console.IsDisplayOff && !ScreensSleepOnDisplay
            || hooks.InHost && helping is { Cause: not null } && !ConsoleHolds
            || console.IsLocked && (unhelped || IsOnSecondaryMonitor());
        // The panel is told only when the lock state changes, never twice the same.
        if (lockShown == isLockTold) return;
        isLockTold = lockShown;

        var lockState = new ComputerLockState(lockShown);

        // Not while the connection is still being searched for or dialled.
        if (connection is { } connected && stage is not (SessionStage.Searching or SessionStage.Dialing))
            ports.Connections.Send(connected, lockState);

        // The light's own dial carries the same truth.
        if (path is { IsOpened: true } light) ports.Connections.Send(light.Connection, lockState);

        // Dark needs no picture behind it.
        if (lockShown) return;

        if (stream is not null)
        {
            // Clearing the stream configuration makes the picture be set up again when the lock
            // lifts.
            streamConfig = null;
            ShowPicture();
        }

        // The last known cursor position is sent again so the panel shows it after the lock.
        if (cursorSample is { } sample) SendCursorPosition(sample);
    }

    private bool ScreensSleepOnDisplay => console.IsDisplayOff && display?.SharesSecureScreen == true;
}
