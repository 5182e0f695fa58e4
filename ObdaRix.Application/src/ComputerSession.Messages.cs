/*
 * Runs one computer's display session: public entry points queue work on a serial mailbox, and
 * received control messages are checked, decoded and dispatched to handlers. Work queued through
 * Post runs its action and then Publish, which rebuilds the session report and hands it to the
 * hooks only when it differs from the last one sent. Incoming messages go OnReceived → Decode → a
 * switch on the message type. Feature-gated kinds that arrive before the greeting are parked in
 * heldBeforeGreeting, and ReadHeldFeatureMessages feeds them back through OnReceived later.
 */
using ObdaRix.Domain;
using ObdaRix.Wire;
using DesktopControlState = ObdaRix.Wire.DesktopControlState;
using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace ObdaRix.Application;

internal sealed partial class ComputerSession
{
    /// <summary>
    /// Kinds seen at least once; Decode treats the first sighting of a kind as the one that logs,
    /// so each kind's notes appear once per session object.
    /// </summary>
    private readonly HashSet<ushort> kindsHeard = new();
    /// <summary>
    /// Kinds dropped because both sides did not offer the needed feature; Add returns true only the
    /// first time, so the drop is logged once per kind.
    /// </summary>
    private readonly HashSet<ushort> kindsDropped = new();
    /// <summary>
    /// Only the newest body per kind is kept, because a later message of the same kind overwrites
    /// the entry. Being sorted, replay runs in ascending kind order rather than arrival order.
    /// </summary>
    private readonly SortedDictionary<ushort, (byte[] Body, MonotonicInstant At)> heldBeforeGreeting = new();

    private IdleReason idleReason = new IdleReason.NotStarted();
    private ConnectOrigin origin = ConnectOrigin.Watching;
    private SessionEndCause graceCause = SessionEndCause.ConnectionLost;

    private List<MonitorMode> monitorModes = new();
    private readonly List<string> monitorTrail = new();
    private readonly HashSet<CodecKind> failedCodecs = new();
    private EncoderCapabilities encoders = EncoderCapabilities.None;
    private IReadOnlyList<HardwareAddress> wakeAddresses = Array.Empty<HardwareAddress>();

    private EncoderRasterLadder rasterLadder = new();
    private readonly List<GpuAdapter> failedRenderers = new();

    private readonly HashSet<LinkKind> rawFailedLinks = new();

    private SpeedTestState shownTest = new SpeedTestState.NotTested();

    private readonly Dictionary<ScaledEncodeProbe, ScaledEncodeCost> scaleCosts = new();

    private TileSessionDigest tileDigest = new();

    public ComputerSession(InstallationId id, ComputerPorts ports, TrustedDisplays trust,
        SessionHooks hooks, KnownDisplay? record)
    {
        this.id = id;
        this.ports = ports;
        this.trust = trust;
        this.hooks = hooks;
        this.record = record;
        name = record?.Name;
        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        // Timer actions go through Post, so each fires on the mailbox and is followed by Publish.
        timers = new MailboxTimers<SessionTimer>(ports.Clock, action => Post(action));
        // Input handling exists only when the ports supply both a poster and input bounds;
        // otherwise input stays null and later uses go through ?.
        input = ports is { Input: { } poster, InputBounds: { } bounds }
            ? new DisplayInput(id, poster, bounds, ports.Clock)
            : null;
        smoothness = new SmoothnessCheck(id, ports, timers,
            ShownStream,
            SmoothnessTargetNow,
            SmoothnessOptionsFor,
            SmoothnessSetupFor,
            StreamRunStatistics,
            ShowStatisticsOverlay);
        // Typing posts straight to the mailbox rather than through Post, so its actions are not
        // followed by Publish.
        typing = ports.Keys is { } injector
            ? new KeyboardTyping(injector, ports.Clock, action => mailbox.Post(action))
            : null;
    }

    public InstallationId Id => id;

    public void Connect(ConnectOrigin requested) => Post(() => OnConnect(requested));

    public void Stop(SessionEndCause cause) => Post(() => End(cause));

    /// <summary>
    /// Runs through mailbox.Run and returns a Task the caller can await, so Publish is called
    /// explicitly at the end. A restart skips the sleep request and sends the Restarting farewell
    /// instead of the cause's own farewell.
    /// </summary>
    public Task Quit(bool forUpdate = false, bool asksDisplay = false, bool restarting = false)
        => mailbox.Run(() =>
        {
            if (asksDisplay && !restarting) AskToSleep(DisplaySleepCause.ComputerShutDown);
            hasQuit = true;
            var cause = forUpdate ? SessionEndCause.AppUpdating : SessionEndCause.AppQuit;
            End(cause, restarting ? PeerFarewell.Restarting : SessionEndCauses.FarewellToDisplay(cause));
            Publish();
        });

    /// <summary>
    /// The callback runs only after End has run on the mailbox.
    /// </summary>
    public void Forget(Action forgotten) => Post(() =>
    {
        isForgotten = true;
        End(SessionEndCause.DisconnectedByUser);
        forgotten();
    });

    public void RouteChanged(DisplayRoute? newRoute) => Post(() => OnRouteChanged(newRoute));

    public void AccessChanged(bool blocked) => Post(() => OnAccessChanged(blocked));

    public void DidWake() => Post(OnDidWake);

    public void MonitorsLost() => Post(OnMonitorsLost);

    public void ChooseQuality(QualityChoice choice) => Post(() => OnChooseQuality(choice));

    public void StreamSettingsChanged() => Post(OnStreamSettingsChanged);

    public void TestConnection() => Post(OnTestConnection);

    public void CancelSpeedTest() => Post(OnCancelSpeedTest);

    private void Post(Action action) => mailbox.Post(() =>
    {
        action();
        Publish();
    });

    private void Publish()
    {
        smoothness.Follow();
        FollowFilesPicture();
        NoteTileRole();
        // While redial waiters exist and a report was already sent, that report is reused. The
        // comparison below then finds no change, so nothing new reaches the hooks during that
        // time.
        var snapshot = redialWaiters is not null && lastReport is { } held
            ? held
            : new SessionReport(id, name,
                new ComputerSessionStatus(Phase(), false, ShowsProgress(), false),
                SuggestedQuality(),
                ShownTest(),
                ridden,
                display?.Panel,
                EncoderOutcomeReport,
                smoothness.Report(),
                smoothness.Pattern(),
                ShownBrightness,
                WifiStutters,
                stage == SessionStage.Streaming ? display?.Version : null,
                EncodingReport(),
                stage is SessionStage.Held or SessionStage.Streaming
                    ? display?.Tools ?? DisplayTools.None
                    : DisplayTools.None,
                monitor,
                smoothness.Shareable,
                continuesHostPicture);
        // If nothing changed, touch settings are still followed when the connection differs from
        // the one they were last sent on.
        if (snapshot != lastReport)
        {
            lastReport = snapshot;
            hooks.Report(snapshot);
            FollowTouchSettings();
        }
        else if (connection != settingsSentOn) FollowTouchSettings();
    }

    private void TellScreens()
    {
        // Sends nothing before the greeting on this connection, or when the display was already
        // told the current state. Only a change, such as from wake to sleep, sends a notice.
        if (!greetedOnConnection || ScreensSleepOnDisplay == isScreenSleepTold) return;
        isScreenSleepTold = ScreensSleepOnDisplay;
        Send(isScreenSleepTold ? new SleepNotice("displaySleep") : new WakeNotice());
    }

    /// <summary>
    /// False when no monitor is chosen, when there is no layout, or when the layout has no bounds
    /// for that output.
    /// </summary>
    private bool IsOnSecondaryMonitor()
        => monitor is { } chosen && ports.Layout?.Bounds(chosen.Output) is { IsPrimary: false };

    private void TellLock(EngineSession? opened)
    {
        if (isLockTold && opened is { } configured) ports.Connections.Send(configured, new ComputerLockState(true));
    }

    private void OnReceived(ushort kind, ReadOnlyMemory<byte> body, MonotonicInstant receivedAt)
    {
        // Any message, even one dropped below, counts as hearing from the display and ends a wait
        // for it to wake.
        lastHeard = ports.Clock.Now;
        if (wakePatienceUntil is not null) { wakePatienceUntil = null; displayAskedToSleep = false; }
        var required = FeatureOffer.RequiredFor(kind);
        if (required is not null)
        {
            // The body is copied so the parked entry does not depend on the caller's buffer;
            // greeting handling can replay it later.
            if (!greetedOnConnection) { heldBeforeGreeting[kind] = (body.ToArray(), receivedAt); return; }
            if (display is not { } facts || !facts.Shares(required))
            {
                if (kindsDropped.Add(kind)) ports.Log.Write(LogLevel.Info, "session",
                    $"Dropped control messages of kind {kind} from {id}: {required} was not offered by both");
                return;
            }
        }
        // A malformed body ends the connection via LoseConnection(false); unknown or host-filtered
        // kinds just yield null.
        var message = Decode(kind, body, kindsHeard, () => LoseConnection(false));
        if (message is null) return;
        hooks.Power?.Heard(id, connectionOpenedAt);
        switch (message)
        {
            case DisplayGreeting greeting:
                OnGreeting(greeting);
                break;
            case Refusal refusal:
                OnRefusal(refusal);
                break;
            // Panel and surface changes are ignored until a display is known, because
            // Handshake.Changed needs the current facts.
            case PanelChanged changed when display is not null:
                OnDisplayChanged(Handshake.Changed(display, changed));
                break;
            case Wire.SurfaceChanged changed when display is not null:
                OnDisplayChanged(Handshake.Changed(display, changed));
                break;
            case FrameAccepted frameAccepted:
                OnFrameAccepted(frameAccepted);
                break;
            // Picture requests and tile acknowledgements with no running stream match no case and
            // are ignored.
            case PictureRequest request when stream is { } running:
                ports.Streams.RequestPicture(running);
                break;
            case TilesReceived received when stream is { } receiving:
                ports.Streams.TilesReceived(receiving, (uint)received.Generation, (ulong)received.Sequence);
                break;
            case TimeProbe probe:
                Send(ReplyTo(probe, receivedAt));
                break;
            case TimeReply reply:
                OnTimeReply(reply, receivedAt);
                hooks.Camera?.Echoed(id, reply, receivedAt);
                break;
            case SpeedTestReport report:
                OnSpeedTestReport(report);
                break;
            case StatisticsReport statistics:
                OnStatisticsReport(statistics, receivedAt);
                break;
            case SleepNotice sleep:
                OnDisplaySleep(sleep);
                break;
            case GoodbyeNotice:
                OnDisplayGoodbye();
                break;
            case WakeNotice:
                OnDisplayCameBack();
                break;
            case WakeRequest:
                OnWakeRequest(receivedAt);
                break;
            case PointerEvents or Scroll or Magnify or PenEvents or DisplayRequest
                or KeyboardState or KeyEvents:
                OnTouchMessage(message);
                break;
            case KeyboardMouseInput keyboardMouse:
                OnKeyboardMouse(keyboardMouse);
                break;
            case SoundState state:
                hooks.Sound?.Received(id, state);
                break;
            case SoundVolumeState volume:
                hooks.Sound?.Received(id, volume);
                break;
            case CameraState state:
                // A missing HoldsPicture counts as false.
                awaitsCameraAnswer = state.HoldsPicture is true;
                hooks.Camera?.Received(id, state);
                break;
            case BrightnessState state:
                OnBrightnessState(state);
                break;
            case WakeAddresses addresses:
                OnWakeAddresses(addresses);
                break;
            case StagePresentationState stagePresentation:
                hooks.Desktop?.Received(id, stagePresentation);
                break;
            case DesktopControlState desktop:
                hooks.Desktop?.Received(id, desktop);
                break;
            case FilesSharingState files:
                // Sharing is on only for the exact string "on"; any other value, null included,
                // means off.
                hooks.Files?.SharingChanged(id, files.Sharing == "on");
                break;
        }
    }

    private IControlMessage? Decode(ushort kind, ReadOnlyMemory<byte> body,
        HashSet<ushort> heard, Action malformed)
    {
        // Computed before the host check, so even a kind dropped there is recorded as heard.
        var first = heard.Add(kind);
        // Inside the Host only the kinds in ConsoleScreenKinds.Accepted are decoded; all others
        // are dropped, logging once per kind.
        if (hooks.InHost && !ConsoleScreenKinds.Accepted.Contains(kind))
        {
            if (first) ports.Log.Write(LogLevel.Info, "session",
                $"Dropped control messages of kind {kind} from {id}: the Host does not read them");
            return null;
        }
        // Unknown fields are recorded only on a kind's first sighting, which feeds the one-time
        // log line below.
        switch (ControlMessages.Parse(kind, body.Span, recordUnknownFields: first))
        {
            case ParsedControl.Decoded decoded:
                if (first && decoded.Listed.Count > 0)
                    ports.Log.Write(LogLevel.Info, "session",
                        $"Control message {kind} from {id} listed {string.Join(", ", decoded.Listed)}");
                return decoded.Message;
            // Only a parse failure other than UnknownKind counts as malformed. An unknown kind
            // falls to the default case and is skipped without harming the connection.
            case ParsedControl.Refused refused when refused.Fault != ControlFault.UnknownKind:
                ports.Log.Write(LogLevel.Warning, "session",
                    $"Malformed control message {kind} from {id}: {refused.Fault} {refused.Detail}");
                malformed();
                return null;
            default:
                if (first) ports.Log.Write(LogLevel.Info, "session",
                    $"Skipped control messages of unknown kind {kind} from {id}");
                return null;
        }
    }

    /// <summary>
    /// The reply echoes the probe's id and send time, and adds this side's receive time and the
    /// current time, both in nanoseconds.
    /// </summary>
    private TimeReply ReplyTo(TimeProbe probe, MonotonicInstant receivedAt)
        => new(probe.Probe, probe.Sent, receivedAt.Nanoseconds, ports.Clock.Now.Nanoseconds);

    /// <summary>
    /// Copied and cleared first because OnReceived can park messages again if the greeting state
    /// changes mid-replay. If greetedOnConnection turns false, the remaining copied messages are
    /// dropped rather than held again.
    /// </summary>
    private void ReadHeldFeatureMessages()
    {
        var held = heldBeforeGreeting.ToArray();
        heldBeforeGreeting.Clear();
        foreach (var (kind, (body, at)) in held)
        {
            if (!greetedOnConnection) return;
            OnReceived(kind, body, at);
        }
    }

    /// <summary>
    /// True for a non-null greeting that lacks any one of panel, surface or formats and whose
    /// versions are compatible. A null greeting matches no pattern and gives false.
    /// </summary>
    private static bool AwaitsFullGreeting(DisplayGreeting? greeting)
        => greeting is { Panel: null } or { Surface: null } or { Formats: null }
            && Handshake.Incompatibility(greeting.ProtocolVersion,
                greeting.OldestProtocolVersion) is null;

    /// <summary>
    /// Checks run in order: version, panel usability, then identity. The first failure calls its
    /// callback and returns null, so at most one callback fires.
    /// </summary>
    private DisplayFacts? ValidGreeting(DisplayGreeting greeting, LinkKind link,
        Action<UpdateRequirement> incompatible, Action<SessionFailure> failed)
    {
        if (Handshake.Incompatibility(greeting.ProtocolVersion, greeting.OldestProtocolVersion)
            is { } requirement)
        {
            incompatible(requirement);
            return null;
        }
        var facts = Handshake.Facts(greeting, link, hooks.Offers);
        if (facts is not { Panel.IsUsable: true })
        {
            failed(SessionFailure.InvalidDisplayPanel);
            return null;
        }
        if (facts.Id != id)
        {
            failed(SessionFailure.DisplayIdentityChanged);
            return null;
        }
        return facts;
    }

    private void OnRefusal(Refusal refusal)
    {
        // Only an "incompatibleVersion" refusal whose versions really are incompatible reports an
        // update need; every other refusal, including one whose versions check as compatible,
        // loses the connection with true.
        if (refusal.Reason == "incompatibleVersion"
            && Handshake.Incompatibility(refusal.ProtocolVersion,
                refusal.OldestProtocolVersion) is { } requirement)
            Incompatible(requirement);
        else LoseConnection(true);
    }

    private void OnDisplayChanged(DisplayFacts changed)
    {
        // An unusable panel leaves the previous facts in place and starts no picture change.
        if (!changed.Panel.IsUsable)
        {
            ports.Log.Write(LogLevel.Warning, "session",
                $"{id} stated a panel that cannot be used; the picture keeps its size");
            return;
        }
        var previous = display;
        display = changed;
        // When only the tile offer changed, with the same panel and formats, it is handled
        // directly and the picture is not restarted.
        if (previous is not null && previous.Tiles != changed.Tiles
            && previous.Panel == changed.Panel && previous.Formats.SequenceEqual(changed.Formats))
        {
            OnTileOfferChanged(previous.Tiles, changed.Tiles);
            return;
        }

        // The picture restart waits SessionTimings.PanelChangeCoalescing. The stage is read when
        // the timer fires, not when the change arrived.
        timers.Arm(SessionTimer.PanelChange, SessionTimings.PanelChangeCoalescing, () =>
        {
            var surface = changed.Panel.SurfacePixelSize;
            var showing = stage is SessionStage.Held or SessionStage.Streaming;
            if (showing) ShowPicture();
            ports.Log.Write(LogLevel.Info, "session",
                $"{id} stated a surface of {surface.Width}x{surface.Height}; {DisplayChangeOutcome(surface, showing)}");
        });
    }

    private string DisplayChangeOutcome(PixelSize surface, bool showing)
    {
        if (!showing) return "no picture runs yet";
        if (stream is null || profile is not { } running) return "the picture starts over";
        var captured = running.CaptureSize;
        // When monitorSizes is null, the != false test is true, so the capture counts as matching.
        // A 2560x1600 surface with known sizes lacking it, and a different capture size, gets the
        // note.
        var matchesMonitor = captured == surface || monitorSizes?.Contains(surface) != false;
        var note = matchesMonitor ? "" : " (the monitor has no mode of the surface's size)";
        return $"the stream captures {captured.Width}x{captured.Height}{note} and sends {running.Size.Width}x{running.Size.Height}";
    }

    private HealthBeat HealthBeat()
    {
        // With no live stream, only the sound and input figures are reported.
        if (StreamRunStatistics() is not var (run, current))
        {
            return new HealthBeat(null, null, null, null, null,
                hooks.Sound?.Health(id), input?.TakeFigures());
        }
        smoothness.TallyClosed(run, current);
        FilesBeat(current);
        // A rate, not a total: the captured count minus the previous beat's count, divided by the
        // beat length. For example, 600 frames over a 10-second beat gives 60. A counter that went
        // backwards gives a negative value, which is clamped to 0 below.
        var captured = (long)((current.FramesCaptured - framesCaptured) / SessionTimings.BeatInterval.TotalSeconds);
        framesCaptured = current.FramesCaptured;
        framesReplaced = current.FramesReplaced;
        return new HealthBeat(Math.Max(0, captured), Math.Max(0, current.FramesSent),
            Math.Max(0, current.FramesReplaced), Math.Max(0, current.WireBusy), null,
            hooks.Sound?.Health(id), input?.TakeFigures());
    }

    private StreamStatistics? ReadStatistics()
        => stream is { } running ? ports.Streams.ReadStatistics(running) : null;

    // The live stream's run and its statistics, together; null when there
    // is no live stream to read.
    private (StreamRun Run, StreamStatistics Statistics)? StreamRunStatistics()
        => CurrentStreamRun is { } run && ReadStatistics() is { } current
            ? (run, current)
            : null;
}
