using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Application;

/// <summary>One display: software, capture take-over, a Direct or Extend stream, then the cut-over.
/// The monitor is what the applied mode made ours, not a name seen beforehand; the picture starts the moment the monitor is a real desktop with its mode in it.</summary>
internal sealed partial class ComputerSession
{
    /// <summary>Grows the desktop to the monitor's mode. The running stream lets go of the adapter
    /// first, since Windows refuses the change while anything renders on it; a mirrored desktop
    /// cannot take the mode at all.</summary>
    private bool FitDesktop(PixelSize mode)
    {
        var layout = ports.Layout;
        // No layout or no bounds for the output counts as nothing to fit; the same size also needs
        // no change, so the running stream is left alone.
        if (layout?.Bounds(monitor!.Output) is not { } now || (now.Width == mode.Width && now.Height == mode.Height))
            return true;
        var asked = $"its monitor's mode {mode.Width}x{mode.Height}";
        if (layout!.IsMirrored(monitor!.Output))
        {
            ports.Log.Write(LogLevel.Warning, "session",
                $"The mirrored desktop of {id} keeps {now.Width}x{now.Height} on {asked}");
            TrailFailure(0, $"mirrored at {now.Width}x{now.Height}, not {mode.Width}x{mode.Height}");
            return false;
        }

        // The stream is stopped before the resize because Windows refuses the change while the
        // adapter renders; a refused resize therefore still leaves the picture stopped.
        StopStream();
        var fitted = layout.Resize(monitor!.Output, mode, out var attempts);
        // No attempts at all means the output was off the desktop, so no Windows error exists to
        // report.
        var outcome = fitted
            ? "took"
            : attempts.Count == 0
                ? "cannot take (off the desktop)"
                : "cannot take (" + string.Join(", ", attempts.Select(Outcome)) + ")";
        ports.Log.Write(fitted ? LogLevel.Info : LogLevel.Warning, "session",
            $"The desktop of {id} ({now.Width}x{now.Height}) {outcome} {asked}{(fitted ? " " + Described(attempts[^1].Way) : "")}");
        if (!fitted)
            TrailFailure(attempts.Count == 0 ? 0 : attempts[^1].Error,
                $"the desktop {now.Width}x{now.Height} {outcome} {mode.Width}x{mode.Height}");
        return fitted;
    }

    private static string Outcome(DesktopAttempt attempt)
    {
        var name = Described(attempt.Way);
        // Pathless is checked before the error code, so an attempt with no path is reported as
        // such whatever its error is.
        return attempt.Pathless
                ? $"{name} found no path to add it on"
                : attempt.Error == 0
                    ? $"{name} succeeded"
                    : attempt.Unread
                        ? $"{name} could not read the layout (Windows error {attempt.Error})"
                        : $"{name} failed (Windows error {attempt.Error})";
    }

    private static string Described(DesktopChangeWay way) => way switch
    {
        DesktopChangeWay.AllowChanges => "as laid out",
        DesktopChangeWay.SaveToDatabase => "as laid out aware of virtual modes",
        _ => "by Windows' extend",
    };

    /// <summary>Keeps the last steps of bringing the monitor up, for the one report that matters:
    /// the monitor never came. Pointless once connected - the outcome is what is recorded then.</summary>
    private void Trail(string step)
    {
        if (hasConnected)
            return;
        // The trail holds at most 8 steps; the oldest is dropped first, so the report keeps the
        // latest steps before the failure.
        if (monitorTrail.Count == 8)
            monitorTrail.RemoveAt(0);
        monitorTrail.Add(step);
    }

    /// <summary>The step that refused, recorded where it refuses, with the error beside it.</summary>
    private void TrailFailure(int error, string detail)
    {
        if (hasConnected)
            return;
        // The failure is also added to the trail, so the last step listed is the refusal itself.
        monitorFailure = error == 0 ? detail : $"{detail} (Windows error {error})";
        Trail(monitorFailure);
    }

    /// <summary>Records what bringing the monitor up amounts to when it never came up: the steps along
    /// the way, and what the machine's display hardware now claims.</summary>
    private void FailMonitor()
    {
        ports.Log.Write(LogLevel.Warning, "session",
            $"The monitor of {id} was never shown, last: {monitorFailure ?? "no failed step recorded"}; steps, then the display hardware now:");
        foreach (var step in monitorTrail)
            ports.Log.Write(LogLevel.Warning, "session", "  step: " + step);
        ports.Log.Write(LogLevel.Warning, "session",
            "  renders our monitors: " + Named(ports.Monitors.RenderAdapter));
        // A missing hardware description yields no lines rather than an empty one.
        foreach (var line in (ports.DisplayHardware?.Invoke() ?? "")
                     .Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries))
            ports.Log.Write(LogLevel.Warning, "session", "  " + line);
        // The trail is cleared before Fail so a later attempt in this session does not report
        // stale steps.
        ForgetMonitorTrail();
        Fail(SessionFailure.VirtualDisplayCreationFailed);
    }

    /// <summary>The mistakes of a reconnect that worked.</summary>
    private void ForgetMonitorTrail()
    {
        monitorTrail.Clear();
        monitorFailure = null;
    }

    /// <summary>The counted run of unanswered dials and the link they ran over, once enough of them
    /// have followed one another.</summary>
    private NotAnsweringDetails? NotAnsweringState() =>
        unansweredDials >= 3
            ? new NotAnsweringDetails(unansweredLink, NeighborReply.Unknown)
            : null;

    /// <summary>The dial of the attempt in hand ran out without an answer at all.</summary>
    private void DialDeadlinePassed()
    {
        NoteUnanswered();
        DialFailed();
    }

    /// <summary>That dial ended: a timeout is a gap to count, and any other close means the
    /// connection was there after all, so the run of gaps is over.</summary>
    private void DialClosed(ConnectionClose close)
    {
        // Only a timeout is a gap; a refusal or any other close shows something answered.
        if (close.Reason == ConnectionCloseReason.Timeout)
        {
            NoteUnanswered();
            return;
        }
        ForgetUnanswered();
    }

    /// <summary>A dial over a network route got no answer: counted, and reported once the run is
    /// long enough.</summary>
    private void NoteUnanswered()
    {
        // One held for waking does not count either: the gaps before the wake were the display's
        // own doing, and the next attempt after it is the one to ask about.
        if (waitingForWake || !SessionTimings.ReportsUnansweredDials(dialledLink) || !RoutesOverNetwork(route))
            return;
        // The link is taken from the latest gap, so the report names the link the run ended on.
        unansweredDials++;
        unansweredLink = dialledLink;
        // Compared with == 3, the report and analytics event fire once per run, not on every
        // further gap.
        if (unansweredDials == 3
            && NotAnsweringState() is { } state)
        {
            ports.Analytics.Record(new AnalyticsEvent.DisplayNotAnswering(state.Link, state.Reply));
            ports.Log.Write(LogLevel.Info, "session",
                $"{id} is seen over {EnumToken.Of(state.Link)} but {unansweredDials} dials in a row got no answer (neighbour {EnumToken.Of(state.Reply)})");
        }
    }

    /// <summary>The user's link preferences changed: the count of unanswered dials starts over.</summary>
    public void LinkPreferencesChanged() => Post(ForgetUnanswered);

    /// <summary>A route that no longer runs over the network ends the run of unanswered dials.</summary>
    private void FollowRouteForUnanswered(DisplayRoute? newRoute)
    {
        // A null route counts as not over the network and also ends the run.
        if (!RoutesOverNetwork(newRoute))
            ForgetUnanswered();
    }

    private static bool RoutesOverNetwork(DisplayRoute? route) =>
        route is { } heard && SessionTimings.ReportsUnansweredDials(heard.Interface.Kind);

    /// <summary>A hearing wins: a dial that answered is news kept as news, not dragged into a report.</summary>
    private void ForgetUnanswered()
    {
        unansweredDials = 0;
    }

    /// <summary>Another network interface answered, or the cable came back: put a picture on it.</summary>
    public void OfferPath(DisplayRoute offered, bool movesAutomatically) => Post(() => OnPathOffered(offered, movesAutomatically));

    public void CablePulled() => Post(OnCablePulled);

    public void PathGone() => Post(OnPathGone);

    private void OnPathOffered(DisplayRoute offered, bool movesThere)
    {
        // Only while the picture runs and nothing else is under way: a link already in hand stops
        // here, which is what keeps this from dialling twice at once.
        if (stage != SessionStage.Streaming || connection is null || path is not null
            || speedTest is not null || isAway
            || (ridden is { } underWay && offered.Interface.Id == underWay.Id)) return;
        var seal = SealFor(offered);
        // The generation tags events of this dial, so events from an older dial can be told apart.
        var generation = ++dials;
        var dial = DialTo(offered, seal);
        // When the connection cannot be opened, no path is kept and no deadline is armed.
        if (ports.Connections.Open(dial, new ConnectionEvents(this, generation)) is not { } session)
            return;
        path = new PathDial(offered, movesThere, generation, session, seal, dial.ShowsSecureScreens,
            new HashSet<ushort>(), false, false, false);
        // The deadline covers the dial; once opened it is rearmed with the greeting deadline.
        timers.Arm(SessionTimer.PathDeadline, SessionTimings.DialDeadline, PathFailed);
    }

    /// <summary>A link dial opened its connection: greeting, probes.</summary>
    private void OnPathOpened(ControlOpened opened)
    {
        if (path is not { } p) return;
        // A cable can lead anywhere on the same host; the machine that answers has to be the one the
        // host is replacing, or that machine's display is the thing that walks away.
        if (opened.SealedInstallation is { } sealedId && sealedId != id)
        {
            PathFailed();
            return;
        }

        // The path counts as sealed only if the display says so and every message was asked to be
        // sealed.
        path = p with { IsSealed = opened.IsSealed && p.Seal == SealMode.All, IsPinned = IsPinned(opened), IsOpened = true };
        NoteAddressFamily(p.Route, opened);
        ports.Connections.Send(p.Connection,
            Handshake.Greeting(hooks.Computer(), p.Route.Interface.Kind, hooks.Offers, inSetup: false));
        ports.Connections.Send(p.Connection, StatisticsOverlay());
        TellLock(p.Connection);
        timers.Arm(SessionTimer.PathDeadline, SessionTimings.GreetingDeadline, PathFailed);
    }

    /// <summary>One message on a link being tried beside the picture.</summary>
    private void OnPathReceived(ushort kind, ReadOnlyMemory<byte> body, MonotonicInstant receivedAt)
    {
        if (path is not { } p) return;
        // Decode fails the path itself on a bad message, so a null here needs nothing further.
        if (Decode(kind, body, p.KindsHeard, PathFailed) is not { } message) return;
        switch (message)
        {
            case DisplayGreeting greeting:
                PathGreeted(p, greeting);
                return;
            case TimeProbe probe:
                ports.Connections.Send(p.Connection, ReplyTo(probe, receivedAt));
                return;
            case TimeReply reply:
                OnTimeReply(reply, receivedAt);
                return;
            case SpeedTestReport report:
                OnSpeedTestReport(report);
                return;
            case Refusal:
                PathFailed();
                return;
        }
    }

    /// <summary>A link being tried beside the picture served its seconds: walk to it or note it.</summary>
    private void PathMeasured(SpeedTestOutcome outcome)
    {
        // Only a measurement with a record to store it in is kept; anything else fails the path.
        if (outcome is SpeedTestOutcome.Measured measured && record is not null)
        {
            ClosePath();
            var cableFigure = WithCableSpeed(measured.Measurement);
            // With display facts known, the cable figure is bridged to the panel before it is
            // stored.
            SaveRecord(record.Storing(display is { } facts ? BridgeFigure(cableFigure, facts.Panel) : cableFigure));
        }
        else
            PathFailed();
    }

    private void PathFailed()
    {
        // Runs at most once per path: ClosePath clears it, so later deadlines or refusals return
        // here.
        if (path is not { } p) return;
        ports.Log.Write(LogLevel.Info, "session", $"The {p.Route.Interface.Kind} path to {id} failed beside the picture");
        hooks.LinkFailed(p.Route.Interface.Kind);
        ClosePath();
    }

    /// <summary>The listener's signal that the host's cable is gone: what is running - the picture
    /// when the link carried it - is over.</summary>
    private void OnCablePulled()
    {
        // A pulled cable while away does not end the session; the display is expected to be gone
        // then.
        if (stage != SessionStage.Idle && !isAway)
        {
            ports.Log.Write(LogLevel.Info, "session", $"The cable to {id} was pulled");
            End(SessionEndCause.CableUnplugged);
        }
    }

    private void OnPathGone()
    {
        if (connection is not null && stage == SessionStage.Streaming)
            LoseConnection(false);
    }

    private void OnChooseQuality(QualityChoice choice)
    {
        if (display is null) return;
        ports.Settings.Write(ComputerSettings.Quality(id, display.Link), choice.ChosenLevel);
        switch (stage)
        {
            // A picture already up is planned again at the chosen level.
            case SessionStage.Streaming:
                // The cause is set only around ShowPicture so StartStream reports this choice; it
                // is cleared after, so later changes fall back to their own cause.
                qualityChangeCause = choice == QualityChoice.Recommended ? QualityChangeCause.FollowedRecommendation : QualityChangeCause.UserChoice;
                ShowPicture();
                qualityChangeCause = null;
                break;
            default:
                quality = Resolve(display);
                break;
        }
    }

    /// <summary>A setting the stream plan reads changed: a running picture is planned again, otherwise
    /// only the resolved quality is re-read.</summary>
    private void OnStreamSettingsChanged()
    {
        switch (stage)
        {
            case SessionStage.Streaming:
                ShowPicture();
                break;
            default:
                if (display is { } facts) quality = Resolve(facts);
                break;
        }
    }

    /// <summary>Quality depends on the link: whoever resolves it passes the one the
    /// planner will see. The chosen quality is read here and nowhere else below.</summary>
    private ResolvedQuality Resolve(DisplayFacts facts) =>
        Resolve(facts, ports.Settings.Read(ComputerSettings.Quality(id, facts.Link))
            is { } preset ? QualityChoice.Level(preset) : QualityChoice.Recommended);

    /// <summary>Resolves quality for hypothetical facts - the question the decode
    /// advice asks before a stream is running.</summary>
    private ResolvedQuality Resolve(DisplayFacts facts, QualityChoice choice) =>
        QualitySelectionPolicy.Select(new QualitySelectionFacts(
            choice,
            Figure(facts) is { } measured
                ? QualityPolicy.RecommendedLevel(measured, facts.Panel)
                : QualityPolicy.ProvisionalLevel(facts.Link),
            RawFor(facts),
            facts.DecodesRaw,
            StreamPlanner.Plan(QualityLevel.High, PlanInputs(facts)) is not null,
            PlanInputs(facts).Preference));

    /// <summary>The planner's inputs for one display, from what this machine knows: its encoders,
    /// the encodings that failed, the measured link and every setting the user can pin about the
    /// stream, so a session always plans from the same input.</summary>
    private StreamPlanInputs PlanInputs(DisplayFacts facts) =>
        new(facts, encoders, ports.Settings.Read(ComputerSettings.FullColour(id)), failedCodecs,
            ports.Settings.Read(ComputerSettings.Encoder(id)),
            Figure(facts) is { } measuredLink && measuredLink.Link == facts.Link ? measuredLink.SustainedRate : null,
            tilesFailed, hooks.TileProbe.Answer, scaleCosts, monitorSizes,
            ports.Settings.Read(ComputerSettings.FrameRateCap(id)),
            ports.Settings.Read(ComputerSettings.BitRateLimit(id)),
            ports.Settings.Read(ComputerSettings.LowLatency(id)),
            0);

    /// <summary>Plans and starts the picture the way everything above says: link, quality, capture
    /// mode, stream.</summary>
    private void ShowPicture()
    {
        if (connection is null || display is not { } facts || movingRenderer)
            return;
        // A setup hold only applies before any stream exists, and a primary wait only while no
        // monitor exists.
        if ((setupHolds && stream is null) || (waitsForPrimary && monitor is null))
        {
            stage = SessionStage.Held;
            return;
        }

        if (TakeFromHost())
            return;

        var resolved = Resolve(facts);
        // The plan is made twice over the same inputs: once to learn the effective level for the
        // raster rung, then with that rung pinned, so the profile matches the level that is
        // announced.
        var inputs = PlanInputs(facts) with { RasterRung = RasterRung(resolved.Effective) };
        if (resolved.Effective is not { } chosen || StreamPlanner.Plan(chosen, inputs) is not { } profile)
        {
            // After a connection, a missing plan ends the session; before one, it fails with
            // whether the display decodes anything at all.
            if (hasConnected)
                End(SessionEndCause.EncoderFailed);
            else
                Fail(facts.DecodesRaw || facts.DecodesCompressedVideo
                    ? SessionFailure.EncoderUnavailable
                    : SessionFailure.NoUsableStreamFormat);
            return;
        }

        // A layer that came back without a timed scale cost gets one recorded and is planned
        // again; if the second plan yields nothing, the first profile stands.
        if (profile.Layer?.Untimed is { } untimed)
        {
            inputs = inputs with { ScaleCosts = WithScaleCost(untimed) };
            profile = StreamPlanner.Plan(chosen, inputs) ?? profile;
        }

        NoteHevcWalk(profile, chosen, inputs.RasterRung);

        // The monitor the desktop was given for this mode, the mode for the layout this
        // rendering works in, then the picture: the taken display is never empty to capture.
        if (!AddMonitor(inputs, profile.CaptureSize))
        {
            MonitorUnavailable();
            return;
        }

        if (RendererMissed())
            return;

        // Before the first stream the resolved quality is published early, while the monitor is
        // still being brought up.
        if (stream is null)
            quality = resolved;
        var sendingTo = monitor!.Output;
        // A layout that does not yet list the monitor means the desktop has not taken it; waiting
        // here keeps the stream from starting on an output with no bounds.
        if (ports.Layout is { } opening && opening.Bounds(sendingTo) is null)
        {
            WaitForMonitor(opening);
            return;
        }
        // Only reached once the monitor shows in the layout, so the wait count starts over for the
        // next time.
        monitorWaits = 0;
        RendererSettled();

        if (!EncodersSettled(monitor.Output.Adapter))
            return;

        // A console hold only stops the first stream; a running picture keeps being replanned.
        if (ConsoleHolds && stream is null)
        {
            stage = SessionStage.Held;
            return;
        }

        // TakeMode runs before FitDesktop: the desktop is only resized to a mode the monitor
        // already holds, and either refusal reports the monitor as refused.
        if (!TakeMode(profile.CaptureSize) || !FitDesktop(profile.CaptureSize))
        {
            MonitorRefused();
            return;
        }
        // Set again here, not only when no stream runs, so a running picture's quality follows the
        // resolved level once it is actually restarted.
        quality = resolved;
        StartStream(profile, chosen, inputs.SustainedRate);
    }

    private void StartStream(StreamProfile planned, QualityLevel level, BitRate? sustainedRate)
    {
        var tiled = planned.Tiles != TileMode.None;
        var newConfig = new StreamConfig(
            monitor!.Output,
            generation,
            planned.Size,
            planned.Codec,
            planned.Layout,
            planned.FrameRateCap,
            planned.BitRate,
            display!.FrameLimit,
            planned.Tiles,
            planned.CaptureSize,
            planned.TileByteRate,
            tiled && sustainedRate is { } rate ? rate.BitsPerSecond / 8 : 0,
            planned.LowLatency,
            planned.Refinement);
        // An identical picture restated just restates it: the accepted picture does not start over.
        if (stream is not null && newConfig == streamConfig && planned == profile && level == runningLevel)
            return;

        var retuned = RetuneRate(planned, level, newConfig);
        if (!retuned)
        {
            // A restart takes a new generation and drops acceptance, so the display must accept
            // this announcement before the picture counts as accepted.
            generation++;
            accepted = false;
            newConfig = newConfig with { Generation = generation };
            Send(Handshake.Announcement(planned, generation, level));
            // A running stream is reconfigured in place when possible; otherwise it is stopped and
            // a new one started.
            if (stream is not { } hosted || !ports.Streams.Reconfigure(hosted, newConfig))
            {
                if (stream is { } failing)
                    ports.Streams.Stop(failing);
                stream = ports.Streams.Start(connection!.Value, newConfig, out var sessionClosed);
                framesCaptured = 0;
                // A stream that did not start though the start went through means another session
                // got there first.
                if (stream is null && sessionClosed)
                {
                    SessionWentFirst();
                    return;
                }
                if (stream is null && tiled)
                {
                    TilesRefused(planned);
                    return;
                }
                if (stream is null)
                {
                    ports.Log.Write(LogLevel.Warning, "session",
                        $"The {planned.Codec} stream to {id} did not start; the next encoding takes over");
                    // The failed codec is excluded before replanning, so ShowPicture picks the
                    // next encoding and does not loop on this one.
                    failedCodecs.Add(planned.Codec);
                    ShowPicture();
                    return;
                }
                if (HoldsStream)
                    ApplyHold();
            }
        }
        streamConfig = newConfig;
        // Once set, this stays set; it records that a raw picture ran over the speed test's
        // connection.
        testBesideRaw |= planned.Codec == CodecKind.Raw
            && speedTest?.Connection == connection;
        if (runningLevel is { } previous && previous != level)
            ports.Analytics.Record(new AnalyticsEvent.QualityChanged(previous, level,
                qualityChangeCause ?? (this.quality?.IsLowered == true ? QualityChangeCause.LinkLimit : QualityChangeCause.FollowedRecommendation)));
        profile = planned;
        runningLevel = level;
        TilesPlanned(planned, level);
        // A stream already streaming stays so; only the first start moves to StartingPicture.
        if (stage != SessionStage.Streaming)
            stage = SessionStage.StartingPicture;
        TellConsole();
    }

    /// <summary>Re-values a running picture's rates in place when nothing else about it changed, or
    /// returns false: no picture yet, a raw picture, or any other difference.</summary>
    private bool RetuneRate(StreamProfile planned, QualityLevel level, StreamConfig config)
    {
        if (stream is not { } running || config.Codec == CodecKind.Raw
            || streamConfig is not { } runningConfig)
            return false;

        // The running refinement's rate is carried over so only a difference outside the rates
        // blocks an in-place retune.
        var restartRefinement = config.Refinement;
        if (restartRefinement is not null && runningConfig.Refinement is { } runningRefinement)
            restartRefinement = restartRefinement with { BitRate = runningRefinement.BitRate };
        var retunable = config with
        {
            BitRate = runningConfig.BitRate,
            TileByteRate = runningConfig.TileByteRate,
            Refinement = restartRefinement,
        };
        if (retunable != runningConfig)
            return false;

        Send(Handshake.Announcement(planned, generation, level));
        // The announcement goes out before the reconfigure with the current generation, since a
        // retune does not restart the picture.
        return ports.Streams.Reconfigure(running, config);
    }

    /// <summary>The stream ended on its own: an encoder failure steps the encoding, anything else
    /// recovers the picture.</summary>
    private void OnStreamClosed(EngineStream closed, ConnectionClose close)
    {
        // Only the picture in hand matters: a close from an older picture (replaced or already
        // discarded) must not undo the one running now.
        if (closed != stream) return;
        // Cleared before recovering, so ShowPicture starts a new stream rather than reconfiguring
        // the closed one.
        stream = null;
        accepted = false;
        smoothness.NoteBreak(SmoothnessInterruption.StreamChanged);
        if (close.Reason == ConnectionCloseReason.EncoderFailed && profile is not null)
        {
            AnswerEncoderFailure(profile);
            return;
        }
        RecoverPicture();
    }

    /// <summary>The monitor went with the display driver: it is forgotten, the stream stopped, and
    /// a streaming session rebuilds the picture.</summary>
    private void OnMonitorsLost()
    {
        if (monitor is null) return;
        ForgetMonitor();
        smoothness.NoteBreak(SmoothnessInterruption.PictureLost);
        ports.Log.Write(LogLevel.Warning, "session", $"The monitor of {id} went with the display driver's handle");
        StopStream();
        if (stage is SessionStage.Streaming)
            RecoverPicture();
    }

    private void StopStream()
    {
        if (stream is { } running)
        {
            ports.Streams.Stop(running);
            stream = null;
            accepted = false;
        }
    }

    /// <summary>One place for every post-connection rebuild of the picture, ending the session when
    /// too many have failed.</summary>
    private void RecoverPicture()
    {
        // The fifth failed rebuild ends the session; counting starts with the first rebuild.
        if (++captureFailures >= 5)
        {
            End(SessionEndCause.CaptureFailed);
            return;
        }
        // Rebuilds are delayed by a timer so repeated failures do not spin.
        timers.Arm(SessionTimer.CaptureRecovery, SessionTimings.CaptureRecoveryDelay, () => ShowPicture());
    }

    /// <summary>The host is about to sleep: when asked, the display is asked to sleep too.</summary>
    public Task WillSleep(bool asksDisplay) =>
        mailbox.Run(() =>
        {
            if (asksDisplay)
                AskToSleep(DisplaySleepCause.ComputerAsleep);
            OnWillSleep();
            Publish();
        });

    /// <summary>Asks the display to sleep or shut down, when it shows this computer's picture and
    /// shares the power.</summary>
    private void AskToSleep(DisplaySleepCause cause)
    {
        if (!ShowsPictureAndSharesPower)
            return;
        // A host sleep asks the display to sleep; any other cause asks it to shut down.
        Send(new PowerRequest(cause == DisplaySleepCause.ComputerAsleep ? "sleep" : "shutDown"));
        displayAskedToSleep = true;
        hooks.Power?.Asked(id, wakeAddresses, wakePort, cause);
    }

    private bool ShowsPictureAndSharesPower =>
        stage == SessionStage.Streaming && display?.SharesPower == true;

    private void RememberToWake()
    {
        if (hooks.Power?.IsActive == true && ShowsPictureAndSharesPower)
            hooks.Power.Slept(id, wakeAddresses, wakePort);
    }

    /// <summary>A display asked to sleep that still has a connection gets the wake's patience.</summary>
    private void BearDarkWake()
    {
        if (displayAskedToSleep && connection is not null)
        {
            lastHeard = ports.Clock.Now;
            // Seen as just heard, the display is given one wake round before it counts as silent.
            wakePatienceUntil = lastHeard + WakeTargets.RoundWindow;
        }
    }

    private bool BearsDarkWake => displayAskedToSleep || (hooks.Power?.IsWaking(id) ?? false);

    private void OnWakeRequest(MonotonicInstant receivedAt)
    {
        if (connection is { } session
            && ports.ScreenWaker is { } screenWaker
            && (lastWakeRequest is not { } recorded
                || recorded.Item1 != session
                || receivedAt - recorded.Item2 >= SessionTimings.WakeRequestSpacing))
        {
            // One light per request, and no queue behind it: a repeat on the same connection within
            // the spacing is dropped.
            lastWakeRequest = (session, receivedAt);
            ports.Log.Write(LogLevel.Info, "session", $"{id} asks this PC to light its screens");
            screenWaker.LightScreens();
        }
    }

    /// <summary>One display's physical network addresses and wake port, for wakes only: replaces what
    /// it told before.</summary>
    private void OnWakeAddresses(WakeAddresses message)
    {
        // Replaces the whole list, so addresses the display no longer reports are dropped.
        wakeAddresses = [.. message.Addresses.Select(HardwareAddress.From)];
        // A missing wake port becomes null, not 0.
        wakePort = message.WakePort is { } port ? (int)port : null;
        hooks.Power?.AddressesChanged(id, wakeAddresses, wakePort);
    }

    private bool KeepsMotionSmooth => ports.Settings.Read(ComputerSettings.KeepsMotionSmooth(id));

    private CodecKind PreferredCodec =>
        EncoderPreferences.PreferredCodec(ports.Settings.Read(ComputerSettings.Encoder(id)));
}
