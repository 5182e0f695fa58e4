using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

internal sealed partial class ComputerSession
{
    /// <summary>
    /// The dialled connection answered: its sealing is noted and the pin taken on first use, this computer
    /// greets the display, and the greeting is waited for.
    /// </summary>
    private void OnOpened(ControlOpened opened)
    {
        timers.Cancel(SessionTimer.DialDeadline);
        // The machine that answers has to be the one dialled.
        if (opened.SealedInstallation is { } sealedId && sealedId != id)
        {
            Fail(SessionFailure.DisplayIdentityChanged);
            return;
        }

        if (opened.IsSealed) trust.PinIfNew(id, opened.DisplayIdentity);
        isEncrypted = opened.IsSealed && dialSeal == SealMode.All;
        isPinnedControl = IsPinned(opened);
        if (dialledRoute is { } dialled)
        {
            NoteAddressFamily(dialled, opened);
            ridden = dialled.Interface;
        }

        LogSealing(opened);
        // An answer is a hearing: the run of unanswered dials is over, and a display that answers is
        // awake.
        ForgetUnanswered();
        waitingForWake = false;
        lastHeard = ports.Clock.Now;
        stage = SessionStage.Greeting;
        Send(Handshake.Greeting(hooks.Computer(), dialledLink, hooks.Offers, inSetup: setupHolds));
        Send(StatisticsOverlay());
        TellLock(connection);
        ArmBeat();
        timers.Arm(SessionTimer.GreetingDeadline, SessionTimings.GreetingDeadline, DialFailed);
    }

    /// <summary>
    /// The display introduced itself on the live connection: a partial greeting waits for the full one,
    /// an unfit one ends the start, and otherwise the display is found, remembered and greeted.
    /// </summary>
    private void OnGreeting(DisplayGreeting greeting)
    {
        if (AwaitsFullGreeting(greeting)) return;
        if (ValidGreeting(greeting, dialledLink, Incompatible, Fail) is not { } facts) return;
        if (RedialsSealedForKeyboardMouse(facts)) return;

        timers.Cancel(SessionTimer.GreetingDeadline);
        var now = ports.Clock.Now;
        // A connection back inside its grace ends the grace.
        if (graceSince is not null)
        {
            graceSince = null;
            timers.Cancel(SessionTimer.Grace);
            ports.Log.Write(LogLevel.Info, "session", $"{id} is back");
        }

        refusalsInRow = 0;
        // The search is over: the display was found.
        if (timers.IsArmed(SessionTimer.Search))
        {
            timers.Cancel(SessionTimer.Search);
            ports.Analytics.Record(new AnalyticsEvent.DisplayFound(facts.Link, AnalyticsBuckets.Wait(now - attemptStartedAt)));
        }

        RememberDisplay(facts);
        RememberKeyboardMouseOffer(facts);
        Greeted(facts);
        FollowKeyboardMouse();
        ReadHeldFeatureMessages();
    }

    /// <summary>A display greeted for the first time becomes a known display; a known one keeps its name and kind current.</summary>
    private void RememberDisplay(DisplayFacts facts)
    {
        if (record is null)
        {
            ports.Analytics.Record(new AnalyticsEvent.DisplayAdded());
            SaveRecord(new KnownDisplay(id, facts.Name, false, [], facts.DeviceKind));
            return;
        }

        var updated = record with { Name = facts.Name, DeviceKind = facts.DeviceKind ?? record.DeviceKind };
        if (updated != record) SaveRecord(updated);
    }

    /// <summary>
    /// The display accepted the announced picture. The first acceptance of a start makes the session
    /// streaming, and the very first counts the session as started; every accepted picture brings what
    /// rides on it along: sound, the desktop tools, the cursor, and what waited for the picture.
    /// </summary>
    private void OnFrameAccepted(FrameAccepted frame)
    {
        // Only the picture of the current generation counts; an older one's acceptance is late.
        if (stream is null || frame.Generation != generation || accepted) return;
        accepted = true;
        continuesHostPicture = false;
        captureFailures = 0;
        var now = ports.Clock.Now;
        if (stage == SessionStage.StartingPicture) stage = SessionStage.Streaming;
        if (!hasConnected)
        {
            hasConnected = true;
            connectedAt = now;
            ForgetMonitorTrail();
            ports.Analytics.Record(new AnalyticsEvent.ComputerSessionStarted(
                display?.Link ?? default, runningLevel.GetValueOrDefault(),
                AnalyticsBuckets.Wait(now - attemptStartedAt),
                AnalyticsBuckets.Peers(hooks.OtherConnectedDisplays(id)),
                isEncrypted, AnalyticsEvent.EncodingOf(profile)));
            ports.Log.Write(LogLevel.Info, "session",
                $"Session with {id} started: {profile?.Codec} at {runningLevel} over {display?.Link}");
            FollowActivity();
        }

        hooks.Sound?.PictureShown(id);
        ShowDesktopTools();
        ResendCursor();
        PictureBackAfterRedial();
        OnPictureFlows();
    }

    /// <summary>The display came back to the foreground: the picture runs again, freshly drawn.</summary>
    private void OnDisplayCameBack()
    {
        if (!isAway) return;
        isAway = false;
        timers.Cancel(SessionTimer.Away);
        ApplyHold();
        if (stream is { } running) ports.Streams.RequestPicture(running);
        ResendCursor();
        ports.Log.Write(LogLevel.Info, "session", $"{id} is back in the foreground");
    }

    /// <summary>The Host let go of the display: a picture waiting on it starts.</summary>
    private void OnHostReleased()
    {
        timers.Cancel(SessionTimer.HostRelease);
        if (!isHeldByHost) return;
        isHeldByHost = false;
        ports.Log.Write(LogLevel.Info, "session", $"The Host released {id}");
        if (stage is SessionStage.StartingPicture or SessionStage.Held && stream is null) ShowPicture();
    }

    /// <summary>
    /// What the query of the encoders answered, or the timer in its place with the encoders already known;
    /// an answer for another graphics card than the one the picture now needs asks again.
    /// </summary>
    private void EncodersAnswered(GpuAdapter asked, EncoderCapabilities answer)
    {
        if (encoderRecheck != EncoderRecheck.Asked) return;
        timers.Cancel(SessionTimer.EncoderRecheck);
        if ((pinnedRenderer ?? monitor?.Output.Adapter) is { } needed && needed != asked)
        {
            encoderRecheck = EncoderRecheck.Due;
        }
        else
        {
            encoderRecheck = EncoderRecheck.Answered;
            encoders = answer;
            ports.Log.Write(LogLevel.Info, "session", $"The encoders of {Named(asked)} answered for {id}");
        }

        ShowPicture();
    }

    /// <summary>What belonged to the connection that is gone, as it goes; a path being measured finishes on its own.</summary>
    private void ForgetConnection()
    {
        timers.Cancel(SessionTimer.DialDeadline, SessionTimer.GreetingDeadline, SessionTimer.Beat,
            SessionTimer.HelperAnswer, SessionTimer.PanelChange);
        if (speedTest is not { Purpose: SpeedTestPurpose.PathTest }) ClosePath();
        hooks.Sound?.Lost(id);
        hooks.Camera?.Lost(id);
        hooks.Files?.Lost(id);
        ForgetWhatRodeTheConnection();
        streamConfig = null;
    }

    /// <summary>The path beside the picture greeted: it is measured, or, when the session moves there, taken over.</summary>
    private void PathGreeted(PathDial p, DisplayGreeting greeting)
    {
        if (AwaitsFullGreeting(greeting)) return;
        if (ValidGreeting(greeting, p.Route.Interface.Kind, OnPathUpdateRequired, OnPathSessionFailure) is not { } facts)
            return;
        timers.Cancel(SessionTimer.PathDeadline);
        if (p.MovesThere) MoveToPath(p, facts);
        else Launch(SpeedTestPurpose.PathTest, facts, p.Connection);
    }

    /// <summary>
    /// The cut-over: the path's connection becomes the session's, the old one closes, and the picture
    /// starts again on the new link.
    /// </summary>
    private void MoveToPath(PathDial p, DisplayFacts facts)
    {
        ports.Log.Write(LogLevel.Info, "session", $"{id} moves from {ridden?.Kind} to {p.Route.Interface.Kind}");
        path = null;
        if (connection is { } old) ports.Connections.Close(old);
        ForgetWhatRodeTheConnection();
        streamConfig = null;
        var now = ports.Clock.Now;
        connection = p.Connection;
        attempt = p.Attempt;
        connectionOpenedAt = now;
        lastHeard = now;
        dialSeal = p.Seal;
        dialShowsSecureScreens = p.ShowsSecureScreens;
        dialledLink = p.Route.Interface.Kind;
        dialledRoute = p.Route;
        ridden = p.Route.Interface;
        isEncrypted = p.IsSealed;
        isPinnedControl = p.IsPinned;
        RememberKeyboardMouseOffer(facts);
        Greeted(facts);
        FollowKeyboardMouse();
    }

    /// <summary>Ends the path beside the picture, with a measurement still running on it.</summary>
    private void ClosePath()
    {
        if (path is not { } p) return;
        path = null;
        timers.Cancel(SessionTimer.PathDeadline);
        if (speedTest is { Purpose: SpeedTestPurpose.PathTest } running)
        {
            CancelRun(running);
            StopRun();
        }

        ports.Connections.Close(p.Connection);
    }

    /// <summary>Starts measuring a link on a connection: one run at a time, its deadline armed, its first step taken.</summary>
    private void Launch(SpeedTestPurpose purpose, DisplayFacts facts, EngineSession on)
    {
        if (speedTest is { } replaced)
        {
            CancelRun(replaced);
            StopRun();
        }

        var now = ports.Clock.Now;
        var run = new SpeedTestRun(purpose, on, facts.Link, facts.Panel, facts.FrameLimit, nextTest, now);
        nextTest += SpeedTestRun.TestNumbers;
        speedTest = run;
        // Before any picture the session shows that it measures.
        if (stage == SessionStage.Greeting) stage = SessionStage.Measuring;
        if (purpose is SpeedTestPurpose.SessionTest or SpeedTestPurpose.PersonTest)
            shownTest = new SpeedTestState.Running(0, null);
        testBesideRaw |= stream is not null && profile?.Codec == CodecKind.Raw && on == connection;
        ports.Log.Write(LogLevel.Info, "session", $"Measuring the {facts.Link} link to {id} ({purpose})");
        ArmPhaseDeadline(run, SessionTimings.SpeedTestDeadline);
        Drive(run, run.Start(now));
    }

    /// <summary>Carries out a run's next step: a probe, a wait, a burst phase, or its end.</summary>
    private void Drive(SpeedTestRun run, SpeedTestStep? step)
    {
        // A run that was stopped or replaced takes no further steps.
        if (speedTest != run) return;
        switch (step)
        {
            case SpeedTestStep.Probe probe:
                ports.Connections.Send(run.Connection, probe.Message);
                timers.Arm(SessionTimer.SpeedTestStep, probe.Next, () => Drive(run, run.Tick(ports.Clock.Now)));
                break;
            case SpeedTestStep.Wait wait:
                timers.Arm(SessionTimer.SpeedTestStep, wait.Next, () => Drive(run, run.Tick(ports.Clock.Now)));
                break;
            case SpeedTestStep.Phase phase:
                timers.Cancel(SessionTimer.SpeedTestStep);
                // The display hears of the phase before the bursts leave.
                ports.Connections.Send(run.Connection, SpeedTestRun.StartMessage(phase.Plan));
                if (!ports.SpeedTests.Start(run.Connection, phase.Plan))
                {
                    CancelRun(run);
                    Finish(run, new SpeedTestOutcome.Failed(SpeedTestFailure.Interrupted));
                    return;
                }

                ArmPhaseDeadline(run, SessionTimings.SpeedTestDeadline);
                break;
            case SpeedTestStep.Finished finished:
                Finish(run, finished.Outcome);
                break;
        }
    }

    /// <summary>No run is held any more, and its timers go with it.</summary>
    private void StopRun()
    {
        speedTest = null;
        timers.Cancel(SessionTimer.SpeedTest, SessionTimer.SpeedTestStep);
    }

    /// <summary>A Test connection that was waiting stops waiting; whether one was.</summary>
    private bool StopWaiting()
    {
        if (!personTestWaiting) return false;
        personTestWaiting = false;
        timers.Cancel(SessionTimer.PersonTestWait);
        return true;
    }

    /// <summary>The panel's brightness is no longer known, and an adjustment under way is dropped uncounted.</summary>
    private void ForgetBrightness()
    {
        reportedBrightness = null;
        brightnessAdjustment = null;
        timers.Cancel(SessionTimer.Brightness);
    }
}
