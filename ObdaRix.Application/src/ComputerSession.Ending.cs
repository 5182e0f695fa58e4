/*
 * Ends, fails or tears down a host-side session with one display, and keeps the per-session work
 * around it: cursor forwarding, the files tool's picture and beats, keyboard and mouse gating, and
 * adding the virtual monitor and waiting for it. End, Fail and Incompatible each run Teardown and
 * then set the stage to Idle with a reason that Phase later reports. Teardown resets the fields
 * that the rest of the session class reads, such as stage flags, timers, monitor, profile and
 * speed tests. Public entry points hand their work to Post instead of touching this state
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaRix.Domain;
using ObdaRix.Wire;
using PixelLayout = ObdaRix.Domain.PixelLayout;

namespace ObdaRix.Application;

// One session with one display, from the host's side: it dials the display,
// keeps a monitor for it, and streams the computer's picture to it.
internal sealed partial class ComputerSession
{
    /// <summary>
    /// The checks run in priority order: Idle and Streaming come first, then waiting for wake, then
    /// a running grace period, then the not-answering state, and only then the stage itself. The
    /// default arm covers StartingPicture and any stage not named.
    /// </summary>
    private ComputerSessionPhase Phase()
    {
        if (stage == SessionStage.Idle) return new ComputerSessionPhase.Idle(idleReason);
        if (stage == SessionStage.Streaming)
            return new ComputerSessionPhase.Connected(
                new ConnectedDetails(display?.Link ?? default,
                    runningLevel ?? default, isEncrypted,
                    awaitsCameraAnswer, isAway));
        if (waitingForWake) return new ComputerSessionPhase.WaitingForWake();
        if (graceSince != null) return new ComputerSessionPhase.Reconnecting();
        if (NotAnsweringState() is { } notAnswering) return new ComputerSessionPhase.NotAnswering(notAnswering);
        return stage switch
        {
            SessionStage.Searching => new ComputerSessionPhase.Searching(),
            SessionStage.Dialing => new ComputerSessionPhase.Connecting(ConnectingStep.Dialing),
            SessionStage.Greeting => new ComputerSessionPhase.Connecting(ConnectingStep.ExchangingGreetings),
            SessionStage.Measuring => new ComputerSessionPhase.Connecting(ConnectingStep.MeasuringLink),
            SessionStage.Held => new ComputerSessionPhase.Connecting(ConnectingStep.HeldForSetup),
            _ => new ComputerSessionPhase.Connecting(ConnectingStep.StartingPicture),
        };
    }

    /// <summary>
    /// True only while connecting: not idle, held or streaming, not waiting for wake, and not in
    /// the not-answering state. During a grace period progress shows whatever the origin; otherwise
    /// the origin must not be Watching and the search must not have expired.
    /// </summary>
    private bool ShowsProgress() =>
        stage is not (SessionStage.Idle or SessionStage.Held or SessionStage.Streaming)
        && !waitingForWake
        && (graceSince != null || (origin != ConnectOrigin.Watching && !searchExpired))
        && NotAnsweringState() == null;

    private void OnAccessChanged(bool blocked)
    {
        // Losing access never ends the session; it dials again once access is back.
        accessBlocked = blocked;
        // While access is blocked, a waiting speed test fails as Unreachable and no dial is tried;
        // clearing the block dials straight away.
        if (blocked) { FailWaitingTest(SpeedTestFailure.Unreachable); return; }
        TryDial();
    }

    private void OnWillSleep()
    {
        sleeping = true;
        FailWaitingTest(SpeedTestFailure.Unreachable);
        // Send drops the notice if no connection is live.
        Send(new SleepNotice("systemSleep"));
    }

    private void OnDidWake()
    {
        sleeping = false;
        // Unanswered requests are forgotten before anything is sent after the wake.
        ForgetUnanswered();
        Send(new WakeNotice());
        // The screen went off with the user; tell the displays that we are
        // awake again.
        isScreenSleepTold = false;
        TellScreens();
        BearDarkWake();
        // A grace period that was running is started again with the cause it had.
        if (graceSince != null) StartGrace(graceCause, true);
        // Dialing comes last, after the wake state and screens have been reset.
        TryDial();
    }

    /// <summary>
    /// The farewell follows from the cause; the other overload allows a different one or none.
    /// </summary>
    private void End(SessionEndCause cause)
        => End(cause, cause.FarewellToDisplay());

    private void End(SessionEndCause cause, PeerFarewell? farewell)
    {
        // Ending an idle session does nothing, so a second End records no second summary or
        // farewell.
        if (stage == SessionStage.Idle) return;
        // The summary must come before Teardown, which clears hasConnected, connectedAt and
        // profile, the fields RecordSummary requires.
        RecordSummary(cause);
        // The display learns why the session ended.
        if (farewell is { } sent) SayFarewell(sent);
        // The monitor outlives the session for a grace period, and goes
        // unless the picture comes back within it.
        bool keepsMonitor = cause == SessionEndCause.PeerHandedOver && monitor != null;
        // The monitor is kept only for a hand-over and only if one exists.
        Teardown(keepsMonitor: keepsMonitor);
        stage = SessionStage.Idle;
        idleReason = new IdleReason.Ended(cause);
        // The grace timer is armed after Teardown, which cancels all timers. When it fires, the
        // monitor is released unless the session has meanwhile reached StartingPicture or
        // Streaming.
        if (keepsMonitor)
            timers.Arm(SessionTimer.Grace, SessionTimings.Grace,
                () => { if (stage is not (SessionStage.StartingPicture or SessionStage.Streaming)) ReleaseMonitor(); });
        // An ending that opts out of automatic connection is remembered.
        if (cause.OptsOutOfAutomaticConnection() && record != null)
            SaveRecord(record with { OptedOutOfAutomaticConnection = true });
        ports.Log.Write(LogLevel.Info, "session", $"Session with {id} ended: {cause}");
    }

    private void Fail(SessionFailure failure)
    {
        // Unlike End, this does not check for Idle; a summary is recorded only if the session had
        // connected, and always as ConnectionLost.
        if (hasConnected) RecordSummary(SessionEndCause.ConnectionLost);
        // The link kind comes from the display, else from the route's interface, else the default.
        ports.Analytics.Record(new AnalyticsEvent.ComputerSessionStartFailed(failure,
            display?.Link ?? route?.Interface.Kind ?? default));
        // A Disconnecting farewell is always sent, and is dropped if there is no connection.
        SayFarewell(PeerFarewell.Disconnecting);
        Teardown();
        stage = SessionStage.Idle;
        idleReason = new IdleReason.StartFailed(failure);
        ports.Log.Write(LogLevel.Warning, "session", $"Session with {id} failed: {failure}");
    }

    private void Incompatible(UpdateRequirement requirement)
    {
        // No farewell and no summary are recorded for an incompatible display.
        ports.Analytics.Record(new AnalyticsEvent.DisplayIncompatible(requirement));
        Teardown();
        stage = SessionStage.Idle;
        idleReason = new IdleReason.Incompatible(requirement);
    }

    private void Teardown(bool keepsMonitor = false)
    {
        continuesHostPicture = false;
        // Timers are cancelled first, so no armed callback fires later against the reset state.
        timers.CancelAll();
        DropConnection();
        // Sound is ended in every teardown; camera and monitor are ended only when the monitor is
        // not kept.
        hooks.Sound?.Ended(id);
        if (!keepsMonitor)
        {
            ReleaseMonitor();
            hooks.Camera?.Ended(id);
        }
        ridden = null;
        graceSince = null;
        EndPlannedRedial();
        hasConnected = false;
        connectedAt = null;
        waitingForWake = false;
        isAway = false;
        displayAskedToSleep = false;
        wakePatienceUntil = null;
        // The refusal run starts from zero for the next session.
        refusalsInRow = 0;
        // Nothing pending survives the session it was written for.
        ForgetUnanswered();
        ResetSpeedTests();
        ForgetSlowdown();
        quality = null;
        runningLevel = null;
        profile = null;
        failedCodecs.Clear();
        // A fresh ladder replaces the old one instead of being reset.
        rasterLadder = new EncoderRasterLadder();
        ResetTiles();
        captureFailures = 0;
        ForgetRenderers();
        ForgetMonitorTrail();
    }

    private void ReleaseMonitor()
    {
        // The monitor is captured before ForgetMonitor clears the field, so its id is still at
        // hand for removal.
        if (monitor is { } removed)
        {
            ForgetMonitor();
            ports.Monitors.Remove(removed.Id);
        }
    }

    // Forgets the monitor without removing it.
    private void ForgetMonitor()
    {
        // The cursor and the keyboard go with the monitor.
        StopCursor();
        // Input is aimed at no output once the monitor goes.
        AimInput(null);
        monitor = null;
        // Modes, sizes, wait count, join error and the shown flag go with the monitor, so the next
        // AddMonitor starts clean.
        monitorModes = new List<MonitorMode>();
        monitorSizes = null;
        monitorWaits = 0;
        joinError = 0;
        monitorShowed = false;
    }

    private void RecordSummary(SessionEndCause cause)
    {
        // Nothing is recorded unless the session connected, has a start time and a profile.
        if (!hasConnected || connectedAt is not { } since || profile == null) return;
        var statistics = ReadStatistics();
        var length = ports.Clock.Now - since;
        ports.Analytics.Record(new AnalyticsEvent.ComputerSessionEnded(
            display?.Link ?? default, runningLevel ?? default,
            AnalyticsBuckets.Length(length),
            cause, AnalyticsBuckets.Frames(statistics?.FramesReplaced ?? framesReplaced),
            isEncrypted, AnalyticsEvent.EncodingOf(profile)));
        if (statistics is { } read) IncludeTileStatistics(read);
        RecordTileSummary(length);
    }

    /// <summary>
    /// Disconnecting and any value not listed map to "disconnect".
    /// </summary>
    private void SayFarewell(PeerFarewell farewell) => Send(new GoodbyeNotice(farewell switch
    {
        PeerFarewell.Quitting => "quit",
        PeerFarewell.Updating => "update",
        PeerFarewell.SigningIn => "signingIn",
        PeerFarewell.SigningOut => "signingOut",
        PeerFarewell.Restarting => "restarting",
        _ => "disconnect"
    }));

    // A forgotten display's record is not saved again.
    private void SaveRecord(KnownDisplay updated)
    {
        // A forgotten display keeps neither the in-memory record nor the stored one.
        if (isForgotten) return;
        record = updated;
        ports.KnownDisplays.Save(updated);
        hooks.Remembered(updated);
    }

    private void Send(IControlMessage message)
    {
        // Messages without a live connection are dropped silently.
        if (connection is { } live) ports.Connections.Send(live, message);
    }

    private void WatchCursor(VirtualMonitor watched)
    {
        // The subscription is kept so StopCursor can dispose it.
        cursorWatch = ports.Cursors.Watch(watched.Id, new CursorEvents(this));
    }

    private void StopCursor()
    {
        cursorWatch?.Dispose();
        cursorWatch = null;
        // The cached shape and sample are cleared, so ResendCursor sends nothing until new ones
        // arrive.
        cursorSprite = null;
        cursorSample = null;
    }

    private void ResendCursor()
    {
        // Only what is known is resent; a missing shape or sample is skipped.
        if (cursorSprite is { } sprite) SendCursorShape(sprite);
        if (cursorSample is { } sample) SendCursorPosition(sample);
    }

    private void OnCursorShape(CursorSprite sprite)
    {
        // The latest shape and sample are cached so ResendCursor can repeat them.
        cursorSprite = sprite;
        SendCursorShape(sprite);
    }

    private void OnCursorMoved(CursorSample sample)
    {
        cursorSample = sample;
        SendCursorPosition(sample);
    }

    // The shape is sent relative to the size of the picture being sent.
    private void SendCursorShape(CursorSprite sprite)
    {
        // Nothing is sent outside streaming or for an empty sprite. This also keeps every divisor
        // in Fraction non-zero, since sizes and the frame are checked first.
        if (CursorCanvas() is not { } frame || sprite.Size.IsEmpty) return;
        Send(new CursorShape(
            Convert.ToBase64String(sprite.Png.Span),
            sprite.Size.Width, sprite.Size.Height,
            Fraction(sprite.Size.Width, frame.Width), Fraction(sprite.Size.Height, frame.Height),
            Fraction(sprite.Hotspot.Width, sprite.Size.Width),
            Fraction(sprite.Hotspot.Height, sprite.Size.Height)));
    }

    private void SendCursorPosition(CursorSample sample)
    {
        // While isLockTold is set, positions are not sent, though the sample stays cached.
        if (isLockTold || CursorCanvas() is not { } frame) return;
        // A point is shown only inside the capture frame. For example, X 1920 on a 1920-wide frame
        // counts as hidden and is sent with null coordinates.
        bool shown = sample.Visible && sample.X >= 0 && sample.X < frame.Width
                     && sample.Y >= 0 && sample.Y < frame.Height;
        // The sequence rises with every position sent, hidden ones included; a zero timestamp is
        // sent as null.
        Send(new CursorPosition(
            ++cursorSequence, shown,
            shown ? Fraction(sample.X, frame.Width) : null,
            shown ? Fraction(sample.Y, frame.Height) : null,
            sample.Sampled.Nanoseconds == 0 ? null : sample.Sampled.Nanoseconds));
    }

    private PixelSize? CursorCanvas()
    {
        // A capture size exists only while streaming with a non-empty capture in the profile.
        return stage == SessionStage.Streaming && profile is { CaptureSize.IsEmpty: false } live
            ? live.CaptureSize : null;
    }

    /// <summary>
    /// Scales part/whole by Millionths and rounds, so a 32-pixel cursor on a 1920-wide capture is
    /// sent as 32/1920 of that scale.
    /// </summary>
    private static long Fraction(int part, int whole) =>
        (long)Math.Round(part * Millionths / whole);

    // The desktop panel's controls, offered only to a display that has any.
    private void ShowDesktopTools()
    {
        // The desktop hook runs only with a live connection, known display facts and the Desktop
        // tool flag.
        if (connection is { } live && display is { } facts
            && (facts.Tools & DisplayTools.Desktop) != 0)
            hooks.Desktop?.Connected(id, facts.Name, live, monitor?.Output, facts.Tools);
    }

    private bool EncodersSettled(GpuAdapter monitorAdapter)
    {
        // Settled once an adapter is known or an answer has been recorded; while a query is out
        // this returns false.
        if (encoders.Adapter != null || encoderRecheck == EncoderRecheck.Answered) return true;
        if (encoderRecheck == EncoderRecheck.Due)
        {
            // Moving to Asked first keeps later calls from starting a second query.
            encoderRecheck = EncoderRecheck.Asked;
            var pinned = pinnedRenderer;
            var asked = pinned ?? monitorAdapter;
            // Whichever comes first, the timeout with the current encoders or the posted answer,
            // reaches EncodersAnswered with the same adapter.
            timers.Arm(SessionTimer.EncoderRecheck, SessionTimings.EncoderRecheckLimit,
                () => EncodersAnswered(asked, encoders));
            // The query is scheduled rather than run inline, and a pinned renderer is queried
            // alone; its answer returns to the session through Post.
            ports.Clock.Schedule(TimeSpan.Zero,
                () =>
                {
                    var answer = pinned is { } adapter
                        ? ports.Encoders.QueryOnly(adapter, true)
                        : ports.Encoders.Query(monitorAdapter);
                    Post(() => EncodersAnswered(asked, answer));
                });
        }
        return false;
    }

    private void FilesGreeted(DisplayFacts facts)
    {
        // Both are cleared so the next FollowFilesPicture publishes and the next beat only sets a
        // baseline.
        filesPicture = null;
        filesBeatBase = null;
        if (connection is { } live)
            hooks.Files?.Greeted(id, facts.Name, live, facts.Link,
                facts.Tools.HasFlag(DisplayTools.Files), facts.DeviceKind != null,
                new FilesTrust(trust.Identity(id), identity => trust.PinIfNew(id, identity)));
    }

    // Republishes the picture whenever what it is computed from moves.
    private void FollowFilesPicture()
    {
        if (connection is null || display is not { } facts) return;
        // A session starting its picture stays linked only if the last published picture was
        // linked.
        bool isLinked = stage is SessionStage.Streaming or SessionStage.Held
                     || (stage == SessionStage.StartingPicture && filesPicture is { IsLinked: true });
        bool isHeld = stage != SessionStage.Streaming || speedTest != null || smoothness.IsRunning;
        // A measurement is used only if it was taken on the display's current link.
        var estimate = measurement is { Link: var link } && link == facts.Link ? measurement : null;
        var next = new FilesPicture(
            isLinked, isHeld,
            FilesBudget(facts, estimate?.SustainedRate),
            FileTransferDefault.StartsPrioritized(estimate, facts.Panel));
        // An unchanged picture, as judged by ==, is not republished.
        if (next == filesPicture) return;
        filesPicture = next;
        hooks.Files?.PictureChanged(id, next);
    }

    private FilesLinkBudget FilesBudget(DisplayFacts facts, BitRate? measured)
    {
        // Without a profile the stream is given no rate; an encoded stream uses its bit rate, or
        // zero if none.
        if (profile == null)
            return new FilesLinkBudget(facts.Link, measured, BitRate.Zero, 0);
        if (profile.Codec != CodecKind.Raw)
            return new FilesLinkBudget(facts.Link, measured, profile.BitRate ?? BitRate.Zero, 0);
        // For passthrough the budget is the bits of one frame in the stream's layout. For example,
        // 1920x1080 in NV12 is 3,110,400 bytes, 24,883,200 bits.
        return new FilesLinkBudget(facts.Link, measured, BitRate.Zero,
            profile.Layout.RawFrameByteCount(profile.Size).Bytes * 8);
    }

    // The beat is what changed since the previous statistics.
    private void FilesBeat(StreamStatistics statistics)
    {
        // The first statistics only become the baseline; nothing is reported until a second
        // arrives.
        var earlier = filesBeatBase;
        filesBeatBase = statistics;
        if (earlier == null) return;
        // Each delta is clamped at zero: FramesSent going 100 then 160 gives 60; a drop to 40
        // gives 0 rather than a negative count.
        hooks.Files?.Beat(id, new PictureBeat(
            Math.Max(0L, statistics.FramesSent - earlier.FramesSent), 0L,
            Math.Max(0L, statistics.FramesLostToLink - earlier.FramesLostToLink),
            Math.Max(0L, statistics.WireBusy - earlier.WireBusy)));
    }

    public void SetupHoldChanged(bool holds)
        => Post(() =>
        {
            // A setup hold counts only before the first connection and while the host holds
            // nothing itself.
            setupHolds = holds && !hasConnected && !isHeldByHost;
            ShowIfReleased();
        });

    public void PrimaryWaitChanged(bool waits)
        => Post(() =>
        {
            waitsForPrimary = waits;
            ShowIfReleased();
        });

    // In the host, the console holds while nobody is signed in or while signing out.
    private bool ConsoleHolds => hooks.InHost && (console.Session == null || console.IsSigningOut);

    private void ShowIfReleased()
    {
        // Only a held session is shown; in any other stage these changes just update the flags.
        if (stage == SessionStage.Held) ShowPicture();
    }

    public void KeyboardMouseChanged()
        => Post(FollowKeyboardMouse);

    // The host takes the display's keyboard and mouse only once the display has
    // proved itself with its pinned identity and the switch is on.
    private bool TakesKeyboardMouse => isPinnedControl
                                      && ports.Settings.Read<bool>(ComputerSettings.KeyboardMouse(id));

    // Once a display has offered shared control, the host remembers it.
    private void RememberKeyboardMouseOffer(DisplayFacts facts)
    {
        // Written only when not already set.
        if (facts.SharesKeyboardMouse && !ports.Settings.Read<bool>(ComputerSettings.OffersKeyboardMouse(id)))
            ports.Settings.Write(ComputerSettings.OffersKeyboardMouse(id), true);
    }

    private bool RedialsSealedForKeyboardMouse(DisplayFacts facts)
    {
        // Redials only when the display shares control and the current dial was unsealed; true
        // means the connection was dropped.
        if (!facts.SharesKeyboardMouse || dialSeal != SealMode.None) return false;
        ports.Log.Write(LogLevel.Info, "session",
            $"{id} offers its keyboard and mouse; connecting again with its control sealed");
        LoseConnection(false);
        return true;
    }

    // The display is told whether its keyboard and mouse are taken; only a
    // change is announced, and keys held under the previous state are freed.
    private void FollowKeyboardMouse()
    {
        // Nothing is told before greetings are done or to a display that does not share control.
        if (connection is not { } greeted || stage <= SessionStage.Greeting
            || display is not { SharesKeyboardMouse: true }) return;
        bool takes = TakesKeyboardMouse;
        // The state is keyed by connection as well as value, so a new connection is told again
        // even if the value is unchanged.
        if (toldKeyboardMouse == (greeted, takes)) return;
        // Held keys are freed only when the same connection was previously told its input was
        // taken.
        if (toldKeyboardMouse is ({ } old, true) && old == greeted) ReleaseHeldInput();
        toldKeyboardMouse = (greeted, takes);
        Send(new KeyboardMouseState(takes ? "ready" : "turnedOff"));
    }

    private void OnKeyboardMouse(KeyboardMouseInput message)
    {
        // Input is taken only from a connection that was told its keyboard
        // and mouse are taken.
        if (stage <= SessionStage.Greeting) return;
        // Input is accepted only when this connection's last told state was taking.
        if (connection is not { } greeted || toldKeyboardMouse != (greeted, true))
        {
            if (!hasLoggedRefusedKeyboardMouse)
            {
                // The refusal is logged once; Teardown does not clear this flag.
                hasLoggedRefusedKeyboardMouse = true;
                ports.Log.Write(LogLevel.Warning, "session",
                    $"Keyboard and mouse of {id} refused: {RefusalReason()}");
            }
            return;
        }
        // Input is dropped if there is no input sink.
        input?.Post(message, typing);
    }

    private string RefusalReason()
        => display is { SharesKeyboardMouse: true }
            ? isPinnedControl ? "its switch is off" : "its control is not sealed with its pinned identity"
            : "the greetings do not share the offer";

    private bool AddMonitor(StreamPlanInputs inputs, PixelSize size)
    {
        // Adding is skipped once a monitor exists, so repeated calls reuse it.
        if (monitor != null) return true;
        // Every size the planner can reach is offered to the driver, in both
        // orientations, so a later change of mode finds it.
        var refresh = inputs.Display.Panel.RefreshRate;
        // The requested size is appended after the planner's sizes, and each is paired with its
        // swap. Distinct runs before the cap, so 1920x1080 plus 2560x1440 gives four modes and a
        // square size gives one.
        var modes = StreamPlanner.Sizes(inputs)
            .Append(size).SelectMany(mode => new[] { mode, new PixelSize(mode.Height, mode.Width) })
            .Distinct().Take(MaximumModes)
            .Select(mode => new MonitorMode(mode, refresh)).ToList();
        monitor = ports.Monitors.Add(new MonitorRequest(id,
            MonitorIdentity.For(id), inputs.Display.Panel.PhysicalSize, modes), out var error);
        // On refusal no monitor fields are set, and the driver's error goes into the trail.
        if (monitor == null)
        {
            TrailFailure(error, "the driver refused the monitor on " + Named(ports.Monitors.RenderAdapter));
            return false;
        }
        Trail($"arrived as adapter {monitor.Output.Adapter.Luid:X} target {monitor.Output.TargetId}"
              + $" at {size.Width}x{size.Height} of {modes.Count} modes,"
              + $" rendering on {Named(ports.Monitors.RenderAdapter)}");
        // Cursor and input are hooked up only after the driver returned the monitor.
        NoteRenderer();
        WatchCursor(monitor);
        AimInput(monitor.Output);
        monitorModes = modes;
        monitorSizes = modes.Select(mode => mode.Size).ToList();
        // The first listed mode is taken as preferred, so TakeMode skips asking the driver for it.
        preferredMode = 0;
        return true;
    }

    private bool TakeMode(PixelSize size)
    {
        int pick = monitorModes.FindIndex(mode => mode.Size == size);
        // A size already preferred returns true without a driver call; an unknown size or a
        // refused Prefer logs and fails with preferredMode unchanged.
        if (pick != preferredMode && (pick < 0 || !ports.Monitors.Prefer(monitor!.Id, monitorModes[pick])))
        {
            ports.Log.Write(LogLevel.Warning, "session",
                $"The monitor of {id} refused the mode {size.Width}x{size.Height}");
            TrailFailure(0, $"refused the mode {size.Width}x{size.Height}");
            return false;
        }
        preferredMode = pick;
        return true;
    }

    private void WaitForMonitor(IDesktopLayout layout)
    {
        // After more than 100 polls the wait gives up, resets its count and arms no further poll.
        if (++monitorWaits > 100)
        {
            monitorWaits = 0;
            TrailFailure(joinError, "never reached the desktop on " + Named(ports.Monitors.RenderAdapter));
            NeverReachedDesktop(ports.Monitors.RenderAdapter);
            return;
        }
        // Joining the desktop is tried once, on the twentieth poll; joinError keeps the last
        // attempt's error, or 0 if it joined or nothing was tried.
        if (monitorWaits == 20)
        {
            var joined = layout.Join(monitor!.Output, out var attempts);
            joinError = joined ? 0 : (attempts.Count > 0 ? attempts[^1].Error : 0);
            if (attempts.Count == 0)
            {
                Trail("joining the desktop found nothing to change");
                ports.Log.Write(LogLevel.Warning, "session",
                    $"The monitor of {id} arrived off the desktop; adding it found nothing to change");
            }
            foreach (var attempt in attempts)
            {
                var outcome = Outcome(attempt);
                Trail("joining the desktop " + outcome);
                ports.Log.Write(LogLevel.Warning, "session",
                    $"The monitor of {id} arrived off the desktop; adding it {outcome}");
            }
        }
        // Each poll re-arms the timer to call ShowPicture again.
        timers.Arm(SessionTimer.MonitorArrival, SessionTimings.MonitorArrivalPoll, ShowPicture);
    }

    private void MonitorUnavailable()
    {
        // After the first connection the picture is recovered; before it the monitor failure ends
        // the start.
        if (hasConnected) RecoverPicture();
        else FailMonitor();
    }

    private void MonitorRefused()
    {
        // A refusal matters only while no stream is running.
        if (stream == null) MonitorUnavailable();
    }
}
