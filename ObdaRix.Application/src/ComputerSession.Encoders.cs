using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;
using PixelLayout = ObdaRix.Domain.PixelLayout;

namespace ObdaRix.Application;

internal sealed partial class ComputerSession
{
    /// <summary>
    /// The rung a stream starts at: what the raster ladder gives the requested level
    /// on the display's panel, or the first rung while either is unknown.
    /// </summary>
    private int RasterRung(QualityLevel? level)
    {
        // The ladder follows the preferred codec before it is asked, so the rung comes from that
        // codec's rungs and limits.
        rasterLadder.Follow(PreferredCodec);
        return level is { } requested && display is { } current
            ? rasterLadder.RungFor(requested, current.Panel, KeepsMotionSmooth)
            : 0;
    }

    /// <summary>
    /// Notes what a planned stream says about HEVC: that H.264 was planned although
    /// HEVC is chosen and offered, or that HEVC opened below the requested rung, which
    /// the ladder then keeps as HEVC's limit.
    /// </summary>
    private void NoteHevcWalk(StreamProfile planned, QualityLevel level, int requested)
    {
        // The log is written only when HEVC was truly open to the plan: preferred, supported by
        // the encoders, offered by the display in BGRA and not failed, while the running stream is
        // not already H.264.
        if (planned.Codec == CodecKind.H264 && profile?.Codec != CodecKind.H264
            && PreferredCodec == CodecKind.Hevc && encoders!.HevcMaximum is not null
            && display!.Format(CodecKind.Hevc, PixelLayout.Bgra) is not null && !failedCodecs.Contains(CodecKind.Hevc))
            ports.Log.Write(LogLevel.Info, "session", $"{id} HEVC encodes no raster of {level} on this PC; H.264 takes over");
        // An HEVC stream that opened below the requested rung refused the larger
        // rasters; the limit keeps the next stream from walking them again.
        if (planned.Codec == CodecKind.Hevc && planned.Rung > requested)
        {
            // A larger rung number is a smaller raster, so planned.Rung > requested means the
            // stream opened smaller than asked.
            rasterLadder.Limit(planned.Rung, level, display!.Panel, CodecKind.Hevc);
            ports.Log.Write(LogLevel.Info, "session", $"{id} HEVC refused the larger rasters; it keeps the stream at {planned.Size.Width}x{planned.Size.Height} (rung {planned.Rung})");
        }
    }

    /// <summary>
    /// Answers a stream's encoder failure: the raster steps down, or else the codec
    /// counts as failed, and the picture is planned again. What changed is kept while
    /// the picture replans, so a session that closes first can put it back.
    /// </summary>
    private void AnswerEncoderFailure(StreamProfile failed)
    {
        // The copy is taken before StepDown changes the ladder, so SessionWentFirst can restore
        // the ladder as it stood before this failure.
        var rollback = rasterLadder.Copy();
        // When the ladder cannot step down, the codec is marked failed; only a codec newly added
        // here is recorded, so an undo never removes a codec that had failed before.
        CodecKind? walked = StepDown(failed) || !failedCodecs.Add(failed.Codec) ? null : failed.Codec;
        encoderFailureUndo = (rollback, walked);
        ShowPicture();
        // The undo holds only while ShowPicture runs; once the picture is planned, the changes
        // stand.
        encoderFailureUndo = null;
    }

    /// <summary>
    /// The session closed before its stream started again: what the encoder failure
    /// being answered changed goes back.
    /// </summary>
    private void SessionWentFirst()
    {
        ports.Log.Write(LogLevel.Info, "session", $"The session with {id} closed before its stream started again; it reconnects");
        // Outside an encoder failure being answered there is nothing to put back; the session
        // still reconnects.
        if (encoderFailureUndo is not (var rollback, var walked))
            return;
        rasterLadder = rollback;
        if (walked is { } codec) failedCodecs.Remove(codec);
        this.encoderFailureUndo = null;
    }

    private bool StepDown(StreamProfile failed)
    {
        // A raw stream has no encoder raster to shrink, and without a running level and a display
        // the ladder has no rung to step from.
        if (failed.Codec != CodecKind.Raw && runningLevel is { } level
            && display is not null
            && rasterLadder.EncoderFailed(failed.Size, level, display.Panel, PreferredCodec, KeepsMotionSmooth))
        {
            ports.Log.Write(LogLevel.Debug, "session", $"{id} {failed.Codec} failed at {failed.Size.Width}x{failed.Size.Height}; the stream takes a smaller raster");
            return true;
        }
        return false;
    }

    /// <summary>
    /// Steps the stream's raster for the encoder load of the window that just closed,
    /// and plans the picture again when the ladder changes. Without smooth motion the
    /// ladder settles instead.
    /// </summary>
    private void FollowEncoderLoad(StreamStatistics opened, StreamStatistics closed, TimeSpan period, StreamProfile running)
    {
        // Without smooth motion, encoder load does not move the raster; the ladder settles and
        // this window is not observed.
        if (!KeepsMotionSmooth)
        {
            rasterLadder.Settle();
            return;
        }
        // A capped frame rate is needed to give the window a frame interval; raw streams have no
        // encoder load to follow.
        if (running.Codec == CodecKind.Raw || running.FrameRateCap is not { } cap || runningLevel is not { } level || display is null) return;

        // The counts are differences between the window's two reads, and the last flag marks a
        // window in which no frame was captured.
        var window = new EncoderLoadWindow(
            period,
            Handshake.Clamped(closed.FramesSent - opened.FramesSent + closed.EncoderBusy - opened.EncoderBusy),
            closed.EncodeMedian > TimeSpan.Zero ? closed.EncodeMedian : null,
            3,
            running.Size,
            cap,
            closed.FramesCaptured == opened.FramesCaptured);

        // A running check or speed test counts as measuring.
        var measuring = smoothness.IsRunning || speedTest is not null;
        // A null change means the ladder kept its rung and the picture stays as planned.
        if (rasterLadder.Observe(window, level, display.Panel, measuring) is not { } change)
            return;

        // The picture is planned again before the log, so the log shows the new size of profile
        // next to the old running size.
        ShowPicture();
        var step = change.Step == RasterStep.Down ? "encoder too slow" : "encoder has room";
        var median = StatisticsFormat.OneDecimal(change.EncodeMedian.TotalMilliseconds);
        var interval = StatisticsFormat.OneDecimal(change.FrameInterval.TotalMilliseconds);
        ports.Log.Write(LogLevel.Info, "session", $"{id} raster {running.Size.Width}x{running.Size.Height} -> {profile?.Size.Width}x{profile?.Size.Height} (rung {rasterLadder.Rung}): {step}, encode p50 {median} ms with {change.EncodesInFlight} in flight, of a {interval} ms frame");
    }

    private void NoteRenderer()
    {
        ports.Log.Write(LogLevel.Info, "session", $"The monitor of {id} arrived rendering on {Named(ports.Monitors.RenderAdapter)}");
    }

    private void NeverReachedDesktop(GpuAdapter? failed)
    {
        ports.Log.Write(LogLevel.Warning, "session", $"The monitor of {id} never reached the desktop on {Named(failed)}");

        // Before the stream has ever run, a card the monitor never showed on is left
        // behind and the monitor moves to another one; otherwise it is unavailable.
        if (!hasConnected && stream is null && failed is { } failedCard && !failedRenderers.Contains(failedCard))
        {
            failedRenderers.Add(failedCard);
            AbandonMove();
            ReleaseMonitor();
            // movingRenderer is set before asking, so an answer that arrives after ForgetRenderers
            // clears it is rejected in RendererMoved.
            movingRenderer = true;
            // Each move starts with a fresh count of refusals.
            refusedMoves = 0;
            MoveRenderer();
        }
        else
        {
            AbandonMove();
            MonitorUnavailable();
        }
    }

    /// <summary>
    /// Asks, off the session's thread, for a graphics card other than the ones already
    /// tried, and hands the answer back to the session.
    /// </summary>
    private void MoveRenderer()
    {
        // The tried cards are copied here, since the scheduled work reads them off the session's
        // thread while the session can still change failedRenderers.
        var tried = failedRenderers.ToList();
        ports.Clock.Schedule(TimeSpan.Zero, () =>
        {
            var moved = hooks.GraphicsCards.MoveFrom(tried, out var refused);
            Post(() => RendererMoved(moved, refused));
        });
    }

    /// <summary>
    /// One answer to MoveRenderer. A refusal is asked again on the monitor arrival poll,
    /// up to a hundred times; no card leaves the monitor unavailable, and a card moves
    /// the monitor there and plans the picture again.
    /// </summary>
    private void RendererMoved(PinnedEncoders? moved, bool refused)
    {
        // An answer to a move no longer wanted hands back the card it may have taken, so that card
        // is not left reserved.
        if (!movingRenderer)
        {
            if (moved is not null) hooks.GraphicsCards.MoveAbandoned(moved.Adapter);
            return;
        }
        // The count climbs before the test, so a refusal is asked again on the first through
        // hundredth refusals; the 101st falls through with refused still true.
        if (refused && ++refusedMoves <= 100)
        {
            timers.Arm(SessionTimer.MonitorArrival, SessionTimings.MonitorArrivalPoll, MoveRenderer);
            return;
        }
        movingRenderer = false;
        if (moved is null)
        {
            ports.Log.Write(LogLevel.Warning, "session", $"No other GPU takes the monitor of {id}");
            var why = refused ? "the driver kept refusing a move to another GPU" : "no other GPU takes the monitor";
            // The first failure of the monitor is recorded as a failure and later ones only add to
            // the trail.
            if (monitorFailure is null) TrailFailure(0, why);
            else Trail(why);
            MonitorUnavailable();
            return;
        }
        ports.Log.Write(LogLevel.Info, "session", $"The monitor of {id} moves to {Named(moved.Adapter)}");
        Trail("moves to " + Named(moved.Adapter));

        movedTo = moved.Adapter;
        pinnedRenderer = moved.Adapter;
        encoders = moved.Encoders;
        // A new card brings new encoders, so limits learned on the old one no longer apply; the
        // recheck is made due for the same reason.
        rasterLadder = new();
        encoderRecheck = EncoderRecheck.Due;
        ShowPicture();
    }

    /// <summary>
    /// Whether the monitor was added rendering on a card other than the one it was
    /// moved to; if so, the asked card counts as never having reached the desktop.
    /// </summary>
    private bool RendererMissed()
    {
        // With no move pending, or with the monitor on the asked card, nothing missed.
        if (movedTo is not { } asked || ports.Monitors.RenderAdapter == asked)
            return false;
        ports.Log.Write(LogLevel.Warning, "session", $"The monitor of {id} was added rendering on {Named(ports.Monitors.RenderAdapter)}, not {Named(asked)}");
        TrailFailure(0, "was added rendering on " + Named(ports.Monitors.RenderAdapter) + ", not " + Named(asked));
        // The asked card goes through the never-reached path, so it is tried once and the monitor
        // moves on.
        NeverReachedDesktop(asked);
        return true;
    }

    /// <summary>
    /// The monitor reached the desktop: the first card it showed on is reported, and a
    /// move that landed keeps its card and forgets the ones left behind.
    /// </summary>
    private void RendererSettled()
    {
        // The first card is reported only once per session, however many times the monitor
        // settles.
        if (!monitorShowed)
        {
            monitorShowed = true;
            hooks.GraphicsCards.Showed(ports.Monitors.RenderAdapter);
        }
        if (movedTo is not { } settled) return;
        var names = string.Join(", ", failedRenderers.Select(adapter => Named(adapter)));
        ports.Log.Write(LogLevel.Warning, "session", $"The monitor of {id} reached the desktop on {Named(settled)} after {names} never showed it, and keeps it as the graphics card");
        movedTo = null;
        // The failed cards are cleared only after a move has landed, so the log above can still
        // name them.
        failedRenderers.Clear();
    }

    /// <summary>
    /// A released monitor may take any card again.
    /// </summary>
    private void ForgetRenderers()
    {
        AbandonMove();
        failedRenderers.Clear();
        movingRenderer = false;
    }

    /// <summary>
    /// Gives up a move in flight.
    /// </summary>
    private void AbandonMove()
    {
        if (movedTo is not { } pending)
            return;
        hooks.GraphicsCards.MoveAbandoned(pending);
        movedTo = null;
    }

    /// <summary>
    /// The name of a card for the log: the GPU's own, or its LUID in hex for one the
    /// encoders do not list.
    /// </summary>
    private string Named(GpuAdapter? adapter)
    {
        if (adapter is not { } known) return "no GPU (no driver)";
        return ports.Encoders.Gpus().FirstOrDefault(gpu => gpu.Adapter == known)?.ToString()
            ?? $"GPU {known.Luid:X}";
    }

    // A change of security options redials where it has to, and completes once the
    // redial it causes is done.
    public Task ChangeSecurity()
    {
        // Continuations run asynchronously so that a caller awaiting this task does not continue
        // on the session's thread inside SetResult.
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() =>
        {
            RedialInSetMode();
            // A redial during streaming leaves the task waiting until PictureBackAfterRedial;
            // otherwise the change is already done.
            if (redialWaiters is not null) redialWaiters.Add(done);
            else done.SetResult();
        });
        return done.Task;
    }

    private SessionDial DialTo(DisplayRoute target, SealMode seal)
        => new(target.IPv6, target.IPv4, seal, trust.Identity(id), hooks.ShowsSecureScreens());

    /// <summary>
    /// The seal a dial to this route uses: everything in the host or when all connections
    /// are encrypted, the control channel when the display offers touch or keyboard and
    /// mouse, and nothing otherwise.
    /// </summary>
    private SealMode SealFor(DisplayRoute target) =>
        hooks.InHost || trust.EncryptsAll(id, ports.Settings)
            ? SealMode.All
            : target.IsTouchDisplay || target.OffersKeyboardMouse || ports.Settings.Read(ComputerSettings.OffersKeyboardMouse(id))
                ? SealMode.ControlOnly
                : SealMode.None;

    /// <summary>
    /// Drops the connection so it redials when the seal or the sign-in screen setting
    /// no longer matches the current dial. A running stream leaves the changes waiting
    /// until the redial is done.
    /// </summary>
    private void RedialInSetMode()
    {
        // Without a route the current seal is kept, so only the sign-in screen setting can force a
        // redial.
        var seal = route is { } target ? SealFor(target) : dialSeal;
        var showsSecureScreens = hooks.ShowsSecureScreens();
        // No connection or being away needs no redial; the next dial picks up the new settings.
        if (connection is null || isAway || seal == dialSeal && showsSecureScreens == dialShowsSecureScreens)
            return;
        ports.Log.Write(LogLevel.Info, "session", seal == dialSeal ? $"{id} connects again {(showsSecureScreens ? "with" : "without")} the sign-in screen, as Pro and its switch now say"
            : $"{id} connects again {(seal == SealMode.All ? "encrypted" : "unencrypted")}, as Encrypt connections now says");

        // A list that already exists is kept, so the changes waiting on an earlier redial are
        // answered with this one.
        if (stage == SessionStage.Streaming && redialWaiters is null)
            redialWaiters = [];
        LoseConnection(false);
    }

    /// <summary>
    /// The picture goes back once a redial of the client has connected again.
    /// </summary>
    private void PictureBackAfterRedial()
    {
        if (redialWaiters is null)
            return;
        EndPlannedRedial();
        OnTestConnection();
    }

    /// <summary>
    /// Answers every change that has waited on a redial of the client.
    /// </summary>
    private void EndPlannedRedial()
    {
        // The list is detached before the waiters are answered, so a waiter cannot add to the list
        // while it is being answered.
        var waiters = redialWaiters;
        redialWaiters = null;
        waiters?.ForEach(waiter => waiter.SetResult());
    }

    private void LogSealing(ControlOpened opened)
    {
        ports.Log.Write(
            LogLevel.Info,
            "session",
            $"Connection to {id}: control {(opened.IsSealed ? "sealed" : "plain")}, data {(isEncrypted ? "sealed" : "plain")}");
    }

    // ---- statistics --------------------------------------------------------

    private void OnStatisticsReport(StatisticsReport report, MonotonicInstant receivedAt)
    {
        var queued = Summary(report.CaptureToEnqueue);
        var wire = Summary(report.Wire);
        // A display window is built only when the report carries both a window and a frame count;
        // missing refused and unshown counts count as zero.
        DisplayReportWindow? displayWindow = report is { Window: { } window, Frames: { } frames }
            ? new(Microseconds(window), Handshake.Clamped(frames), Handshake.Clamped(report.RefusedFrames ?? 0), Handshake.Clamped(report.UnshownFrames ?? 0), queued)
            : null;
        StatisticsMemory()?.DisplayReported(displayWindow, queued, receivedAt);
        if (displayWindow is not null) smoothness.Recorder?.DisplayReported(displayWindow, receivedAt);
        ObserveSlowdown(wire);
        if (wire is not null) hooks.Files?.Reported(id, wire.Percentile95);
    }

    /// <summary>
    /// Reads the link's slowdown off the statistics, measured against the previous read
    /// of the same stream run. Skips while no stream runs or no read came back; a change
    /// of level or link starts the detector again.
    /// </summary>
    private void ObserveSlowdown(LatencySummary? wire)
    {
        if (stage != SessionStage.Streaming || CurrentStreamRun is not { } run
            || runningLevel is not { } level || ReadStatistics() is not { } now)
            return;
        var link = display?.Link ?? LinkKind.Ethernet;

        if (slowdown is null || slowdown.Level != level || slowdown.Link != link)
            slowdown = new SlowdownDetector(level, link);
        // A baseline from an earlier run is dropped, so differences never span two stream runs.
        StreamStatistics? then = slowdownBaseline is var (baseRun, previous) && baseRun == run ? previous : null;
        slowdownBaseline = (run, now);
        // The first read of a run only sets the baseline.
        if (then is null) return; // the first read of this run

        // What the detector saw before this window, so a change gets a report of its own.
        var was = slowdown.Suggestion;
        var stalled = slowdown.SeesStalls;
        slowdown.Observe(new SlowdownSample(
            Handshake.Clamped(now.FramesSent - then.FramesSent),
            Handshake.Clamped(now.WireBusy - then.WireBusy),
            wire?.Median, wire?.Percentile95,
            now.FramesCaptured == then.FramesCaptured));
        if (slowdown.Suggestion != was)
            ports.Log.Write(LogLevel.Info, "session", $"The link to {id} got {(slowdown.Suggestion is null ? "calm again" : "slower")}");
        if (slowdown.SeesStalls != stalled)
            ports.Log.Write(LogLevel.Info, "session", $"Over {display?.Link} {id} {(slowdown.SeesStalls ? "stalls at a steady rhythm" : "no longer stalls")}");
    }

    /// <summary>
    /// The standing quality, with the suggestion a slow link calls for while a stream
    /// runs.
    /// </summary>
    private ResolvedQuality? SuggestedQuality()
    {
        if (quality is not { } standing || stage != SessionStage.Streaming || slowdown?.Suggestion is not { } suggestion)
            return quality;
        return standing with { Suggestion = suggestion };
    }

    /// <summary>
    /// Whether a stream over Wi-Fi stalls at a steady rhythm.
    /// </summary>
    private bool WifiStutters =>
        stage == SessionStage.Streaming && display?.Link == LinkKind.Wifi && (slowdown?.SeesStalls ?? false);

    private void ForgetSlowdown()
    {
        slowdown = null;
        slowdownBaseline = null;
    }

    private static LatencySummary? Summary(Wire.Distribution? figures) =>
        figures is { } distribution
            ? new LatencySummary(Microseconds(distribution.Median), Microseconds(distribution.P95 ?? distribution.Median))
            : null;

    // The report's figures clamp before they convert, so a value past the duration's
    // range saturates rather than throws.
    private static TimeSpan Microseconds(long value) =>
        TimeSpan.FromTicks(Math.Clamp(value, long.MinValue / TimeSpan.TicksPerMicrosecond, long.MaxValue / TimeSpan.TicksPerMicrosecond) * TimeSpan.TicksPerMicrosecond);

    /// <summary>
    /// Starts the user's check of the link's smoothness and answers whether it runs.
    /// </summary>
    public void CheckSmoothness(SmoothnessCable cable, Action<bool> answered)
    {
        Post(() =>
        {
            smoothness.Start(cable);
            answered(smoothness.IsRunning);
        });
    }

    /// <summary>
    /// Stops the check of the given run early.
    /// </summary>
    public void StopSmoothnessCheck(int? run) => Post(() => smoothness.Stop(run));

    /// <summary>
    /// The user chose the statistics overlay: its state goes to the display again.
    /// </summary>
    public void StatisticsOverlayChosen() => Post(ShowStatisticsOverlay);

    /// <summary>
    /// The client put the check's pattern on the display.
    /// </summary>
    public void SmoothnessPatternShown(int run) => Post(() => smoothness.PatternShown(run));

    /// <summary>
    /// The client could not show the check's pattern after all.
    /// </summary>
    public void SmoothnessPatternUnavailable(int run) => Post(() => smoothness.PatternUnavailable(run));

    /// <summary>
    /// The stream the check measures, from the running stream's profile, or null while
    /// none runs.
    /// </summary>
    private SmoothnessStream? ShownStream()
    {
        if (stage != SessionStage.Streaming || profile is not { } running || runningLevel is not { } level || display is not { } shown)
            return null;
        return new(shown.Link, level, running.Codec, running.Layout, running.Size, running.FrameRateCap);
    }

    /// <summary>
    /// The stream, where the monitor covers the desktop, and whether it mirrors another
    /// output. Null wherever any of it is unknown.
    /// </summary>
    private SmoothnessTarget? SmoothnessTargetNow()
    {
        if (ShownStream() is not { } stream || monitor is not { } shown || ports.Layout is not { } layout)
            return null;
        return layout.Bounds(shown.Output) is { } bounds ? new(stream, bounds, layout.IsMirrored(shown.Output)) : null;
    }

    /// <summary>
    /// What the streaming PC's own conditions add to the measurement.
    /// </summary>
    private SmoothnessSetup SmoothnessSetupFor(SmoothnessStream stream)
    {
        var current = display;
        var shared = new SharedDisplay(
            DisplayFacts.DeviceOf(current?.DeviceKind),
            current is null ? null : ModelFamily.Of(current.Model),
            current?.ModelIdentifier,
            current?.SystemVersion,
            current?.Version?.Version,
            current?.Panel);
        // The measured rate of this link, sustained or else burst; none when the
        // measurement was taken over another link.
        BitRate? measured = measurement?.Link == stream.Link
            ? measurement.SustainedRate ?? measurement.BurstRate
            : null;
        var capturing = ports.Monitors.RenderAdapter;
        var encoder = ports.Encoders.Gpus().FirstOrDefault(gpu => capturing is { } adapter && gpu.Adapter == adapter)?.Name;
        return new SmoothnessSetup(shared, measured, profile?.Layer is not null, ShareableText.Clean(encoder));
    }

    /// <summary>
    /// What the check can offer: Smooth when it is not already requested and would take
    /// effect, and a lower level when one resolves below the stream's. NothingOnOffer
    /// while the display is unknown.
    /// </summary>
    private SmoothnessOptions SmoothnessOptionsFor(SmoothnessStream stream, SmoothnessCable cable)
    {
        var current = display;
        if (current is null)
            return SmoothnessOptions.NothingOnOffer;
        var level = Resolve(current).Requested;
        // The lowest level has no lower one, so nothing lower is offered.
        QualityLevel? lower = QualityLevels.Lower(stream.Level) is { } down
            ? Resolve(current, QualityChoice.Level(down)).Effective
            : null;
        return new(
            level != QualityLevel.Low && Resolve(current, QualityChoice.Level(QualityLevel.Low)).Effective == QualityLevel.Low,
            lower is { } reachable && (int)reachable < (int)stream.Level,
            cable);
    }

    /// <summary>
    /// The statistics overlay's state: Dashboard's switch, or a check that is measuring.
    /// </summary>
    private OverlayState StatisticsOverlay() =>
        new(ports.Settings.Read(ComputerSettings.ShowsStatisticsOverlay) || smoothness.IsMeasuring);

    /// <summary>
    /// Sends the statistics overlay's state to the display.
    /// </summary>
    private void ShowStatisticsOverlay() => Send(StatisticsOverlay());
}
