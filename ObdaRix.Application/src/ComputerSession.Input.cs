/*
 * Handles the input side of a computer session: touch-channel messages are checked against the
 * pinned flag, then sent to the pointer input, the typing handler, the text-focus hook or the
 * display-request handler. The settings sent to the tablet are built here and sent only when they
 * differ from the last send on that connection. ForgetInputConnection and OnDisplayAway both
 * release held input. The first also clears the pinned flag and the once-only log flags; the
 * second also closes the path, applies the hold and arms the away timer. The nested listeners turn
 * engine callbacks into FromEngine calls tagged with their attempt number, and turn cursor
 * callbacks into posts to the session's mailbox.
 */
using System.Collections.Frozen;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;
using ObdaRix.Domain;

namespace ObdaRix.Application;

internal sealed partial class ComputerSession
{
    void OnTouchMessage(object message)
    {
        // A null TouchFacts drops every message, display requests included, before the pinned
        // check runs and without logging.
        var facts = TouchFacts();
        if (facts is null) return;

        // The session owns its pinned flag, so wrong input is refused HERE.
        // One line per session, for as long as this route is mis-sealed: far
        // fewer than the frames, which is the point of the flag.
        if (!isPinnedControl)
        {
            if (!hasLoggedUnpinnedInput)
            {
                // The flag is set before the write, so later refused messages return silently.
                // ForgetInputConnection clears it, so a new connection can log once again.
                hasLoggedUnpinnedInput = true;
                ports.Log.Write(LogLevel.Warning, "session",
                    $"Input from {id} refused: its control is not sealed with its pinned identity");
            }
            return;
        }

        switch (message)
        {
            // The text-focus hook hears of pointer and pen events only when Post returns true. If
            // Post returns false or input is null, no later case matches the type, so nothing
            // happens.
            case PointerEvents pointer when input?.Post(pointer, facts.Panel) is true:
                hooks.TextFocus?.Posted(id, pointer);
                break;
            case PenEvents pen when input?.Post(pen) is true:
                hooks.TextFocus?.Posted(id, pen);
                break;
            // Scroll and magnify are posted without checking the result and never reach the
            // text-focus hook.
            case Scroll scroll:
                input?.Post(scroll);
                break;
            case Magnify magnify:
                input?.Post(magnify);
                break;
            // KeyboardState only switches the text-focus hook to the on-screen flag and posts
            // nothing to input. Message types not listed fall off the switch with no effect.
            case KeyboardState keyboard:
                hooks.TextFocus?.Switched(id, keyboard.OnScreen);
                break;
            case KeyEvents events:
                typing?.Handle(events);
                break;
            case DisplayRequest request:
                OnDisplayRequest(request, facts);
                break;
        }
    }

    void OnDisplayRequest(DisplayRequest request, DisplayFacts facts)
    {
        switch (request.Action)
        {
            case "quality":
                // A level that Handshake.Quality can't read yields null and is dropped silently,
                // unlike an unavailable level, which is logged.
                var asked = Handshake.Quality(request.Level);
                if (asked is not { } level) return;

                // The cached quality is used when set; otherwise it is resolved from this
                // request's facts.
                var resolved = quality ?? Resolve(facts);
                if (!resolved.Availability(level).IsAvailable)
                {
                    ports.Log.Write(LogLevel.Warning, "session",
                        $"{id} asked for {level}, which cannot be chosen now");
                    return;
                }

                // Asking for the level that is currently recommended is recorded as
                // QualityChoice.Recommended. Any other available level becomes
                // QualityChoice.Level(level).
                OnChooseQuality(level == resolved.Recommended
                    ? QualityChoice.Recommended
                    : QualityChoice.Level(level));
                break;
            // Any other action string falls through the switch and is ignored.
            case "testConnection":
                OnTestConnection();
                break;
        }
    }

    /// <summary>
    /// Points both the input and the text-focus hook at the same monitor output.
    /// </summary>
    void AimInput(MonitorOutput output)
    {
        input?.Aim(output);
        hooks.TextFocus?.Aim(id, output);
    }

    void ForgetInputConnection()
    {
        ReleaseHeldInput();
        isPinnedControl = false;
        hasLoggedUnpinnedInput = false;
        hasLoggedRefusedKeyboardMouse = false;
        // Clearing settingsSentOn makes the next FollowTouchSettings send even byte-identical
        // settings, because its skip needs the connection to match.
        settingsSentOn = null;

        // The text-focus hook is switched off only when the display shares touch.
        if (display?.SharesTouch == true)
            hooks.TextFocus?.Switched(id, false);
    }

    // Every key the input is holding, let go.
    void ReleaseHeldInput()
    {
        input?.ReleaseHeld();
        typing?.ReleaseAll();
    }

    void OnDisplayAway()
    {
        // isAway is set right after this guard, so repeated calls while away return here, as do
        // calls with no connection.
        if (isAway || connection is null) return;

        isAway = true;
        ReleaseHeldInput();
        ClosePath();
        ApplyHold();
        // Arms the Away timer to call DisplaySlept after SessionTimings.AwayGrace.
        timers.Arm(SessionTimer.Away, SessionTimings.AwayGrace, DisplaySlept);
        ports.Log.Write(LogLevel.Info, "session", $"{id} is in the background; its session waits for it");
    }

    // The session's settings, sent once: the same bytes on the same connection
    // are not sent again.
    void FollowTouchSettings()
    {
        if (connection is not { } current || TouchFacts() is not { } facts) return;

        var bytes = ControlMessages.Serialize(TouchSettings(facts));
        // The send is skipped only when both the connection and the serialized bytes match the
        // last send. A new connection, or any changed field, sends again.
        if ((current == settingsSentOn) && sentSettings is not null && bytes.AsSpan().SequenceEqual(sentSettings))
            return;

        settingsSentOn = current;
        sentSettings = bytes;
        ports.Connections.Send(current, SessionSettings.Kind, bytes);
    }

    SessionSettings TouchSettings(DisplayFacts facts)
    {
        var resolved = quality ?? Resolve(facts);

        // What the machine already knows of this tablet's route.
        var known = Figure(facts);

        var estimate = known is null
            ? null
            : (QualityLevel?)QualityPolicy.RecommendedLevel(known, facts.Panel);

        // The first non-null value wins. The order is: a level saved for this id and link, the
        // estimate from known route figures, the level already running, then the provisional level
        // for the link.
        var chosen =
            ports.Settings.Read<QualityLevel?>(ComputerSettings.Quality(id, facts.Link))
            ?? estimate
            ?? runningLevel
            ?? QualityPolicy.ProvisionalLevel(facts.Link);

        var restrictions = Handshake.Restrictions(resolved);
        var notes = Handshake.Notes(resolved);

        var inputReadiness =
            "ready";

        var playsSound = hooks.Sound?.Playing == id;

        var usesMicrophone = false;

        var usesCamera = ports.Settings.Read<bool>(ComputerCamera.UsesCamera(id));

        // The estimate is null when Figure knows nothing, and LastTest is null unless both known
        // and the estimate exist. The last two flags are sent as true or null, never false: true
        // when typing exists, and true when pro is not allowed.
        return new SessionSettings(
            inputReadiness,
            playsSound,
            usesMicrophone,
            usesCamera,
            Handshake.QualityToken(chosen),
            estimate is null ? null : Handshake.QualityToken(estimate.Value),
            known is null || estimate is null ? null
                : new LastTest(known.MeasuredAt.ToUnixTimeSeconds(), Handshake.LinkToken(known.Link),
                    Handshake.QualityToken(estimate.Value)),
            restrictions,
            notes,
            typing is null ? null : true,
            isProAllowed ? null : true);
    }

    /// <summary>
    /// Received passes false as FromEngine's last argument for these kinds and true for every other
    /// kind. Every other listener callback passes true.
    /// </summary>
    static readonly FrozenSet<ushort> UnreportedKinds = new ushort[]
    {
        PointerEvents.Kind,
        PenEvents.Kind,
        Scroll.Kind,
        Magnify.Kind,
        KeyEvents.Kind,
        KeyboardMouseInput.Kind,
        TilesReceived.Kind,
        PictureRequest.Kind,
        TimeProbe.Kind,
    }.ToFrozenSet();

    /// <summary>
    /// Both path failures ignore their detail and go straight to PathFailed.
    /// </summary>
    void OnPathUpdateRequired(UpdateRequirement requirement)
    {
        PathFailed();
    }

    void OnPathSessionFailure(SessionFailure failure)
    {
        PathFailed();
    }

    /// <summary>
    /// Carries the attempt number it was created with. Every engine callback reaches FromEngine
    /// with that number, a session-side action and a path-side action.
    /// </summary>
    sealed class ConnectionEvents : IConnectionListener
    {
        ComputerSession session;
        int attempt;

        public ConnectionEvents(ComputerSession session, int attempt)
        {
            this.session = session;
            this.attempt = attempt;
        }

        public void Opened(ControlOpened opened)
        {
            session.FromEngine(attempt,
                () => session.OnOpened(opened),
                () => session.OnPathOpened(opened),
                true);
        }

        public void Received(ushort kind, ReadOnlyMemory<byte> body, MonotonicInstant receivedAt)
        {
            session.FromEngine(attempt,
                () => session.OnReceived(kind, body, receivedAt),
                () => session.OnPathReceived(kind, body, receivedAt),
                !UnreportedKinds.Contains(kind));
        }

        public void Closed(ConnectionClose close)
        {
            session.FromEngine(attempt,
                () => session.OnClosed(close),
                session.PathFailed,
                true);
        }

        /// <summary>
        /// Stream, tile, capture and helper events have a no-op path-side action. A speed test runs
        /// the same handler on both sides, and a close runs PathFailed on the path side.
        /// </summary>
        public void StreamClosed(EngineStream stream, ConnectionClose close)
        {
            session.FromEngine(attempt,
                () => session.OnStreamClosed(stream, close),
                () => { },
                true);
        }

        public void SpeedTestSent(SpeedTestSent sent)
        {
            session.FromEngine(attempt,
                () => session.OnSpeedTestSent(sent),
                () => session.OnSpeedTestSent(sent),
                true);
        }

        public void TilesStopped(EngineStream stream)
        {
            session.FromEngine(attempt,
                () => session.OnTilesStopped(stream),
                () => { },
                true);
        }

        public void CaptureBlocked(EngineStream stream)
        {
            session.FromEngine(attempt,
                () => session.OnCaptureBlocked(stream),
                () => { },
                true);
        }

        public void HelperChanged(EngineStream stream, ConsoleFailureCause? failure)
        {
            session.FromEngine(attempt,
                () => session.OnHelperChanged(stream, failure),
                () => { },
                true);
        }
    }

    /// <summary>
    /// Cursor callbacks don't call the handlers directly; each one is posted to the session's
    /// mailbox.
    /// </summary>
    sealed class CursorEvents : ICursorListener
    {
        ComputerSession session;

        public CursorEvents(ComputerSession session)
        {
            this.session = session;
        }

        public void ShapeChanged(CursorSprite sprite)
        {
            session.mailbox.Post(() => session.OnCursorShape(sprite));
        }

        public void Moved(CursorSample sample)
        {
            session.mailbox.Post(() => session.OnCursorMoved(sample));
        }
    }

    /// <summary>
    /// As a record, a with-expression copies the KindsHeard reference, so every copy shares and
    /// mutates one set. The three trailing flags start false.
    /// </summary>
    sealed record PathDial(
        DisplayRoute Route,
        bool MovesThere,
        int Attempt,
        EngineSession Connection,
        SealMode Seal,
        bool ShowsSecureScreens,
        HashSet<ushort> KindsHeard,
        bool IsSealed = false,
        bool IsPinned = false,
        bool IsOpened = false);

    /// <summary>
    /// Due is 0, so a field of this type that was never set reads as Due.
    /// </summary>
    enum EncoderRecheck
    {
        Due = 0,
        Asked = 1,
        Answered = 2,
    }
}
