using System;
using System.Collections.Generic;
using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Application;

internal sealed partial class ComputerSession
{
    /// <summary>
    /// On greeting, the stored or current figure is reused only when it belongs to this link and is
    /// still reusable; a running test keeps its display, and the uncompressed rung is confirmed
    /// before the picture shows where it may run.
    /// </summary>
    private void Greeted(DisplayFacts facts)
    {
        hooks.Sound?.Greeted(id, connection!.Value, facts.Link, facts.SharesSound);
        hooks.Camera?.Greeted(id, connection!.Value, facts.Link, facts.SharesCamera, facts.Name);
        FilesGreeted(facts);
        display = facts;
        greetedOnConnection = true;
        TellConsole();
        name = facts.Name;
        // A pinned graphics card supplies its own encoders; without one the encoders are queried
        // afresh.
        PinnedEncoders? pinned = hooks.GraphicsCards.Follow();
        pinnedRenderer = pinned?.Adapter;
        encoders = pinned?.Encoders ?? ports.Encoders.Query();
        encoderRecheck = EncoderRecheck.Due;
        // The figure already held survives a repeat greeting only on the same link and while still
        // reusable; otherwise the record's figure for this link is read, which may also be
        // unusable.
        measurement = measurement is { } current
            && current.Link == facts.Link
            && Reusable(current)
            ? current
            : StoredMeasurement(facts.Link);
        if (measurement is null)
        {
            // No usable figure: a computer that has connected before measures
            // beside the picture; otherwise the link is measured first.
            if (hasConnected)
            {
                testBesidePictureDue = true;
                ShowPicture();
                return;
            }
            Launch(SpeedTestPurpose.SessionTest, facts, connection!.Value);
            return;
        }
        // A running test keeps what it shows; otherwise the stored figure is shown.
        if (!shownTest.IsRunning)
        {
            shownTest = new SpeedTestState.Finished(
                QualityPolicy.SpeedTestResultFor(measurement, facts.Panel));
        }
        // The uncompressed rung is confirmed once where it may run, and the
        // picture waits on the confirmation.
        if (RawMayRun(facts)
            && (QualityPolicy.CarriesRaw(measurement, facts.Panel)
                || QualityPolicy.ConfirmsRawBelowRawRate(measurement.Link)))
        {
            Launch(SpeedTestPurpose.Confirmation, facts, connection!.Value);
            return;
        }
        ShowPicture();
    }

    /// <summary>
    /// Whether the uncompressed rung may be measured at all: the display
    /// decodes it, neither the codec nor this link has failed it, and the
    /// person's encoder preference allows it.
    /// </summary>
    private bool RawMayRun(DisplayFacts facts) =>
        facts.DecodesRaw
        && !failedCodecs.Contains(CodecKind.Raw)
        && !rawFailedLinks.Contains(facts.Link)
        && ports.Settings.Read(ComputerSettings.Encoder(id)) is EncoderPreference.Automatic or EncoderPreference.Lossless;

    /// <summary>
    /// What the menu compares candidates by: the figure read beside the
    /// uncompressed rung, unless the running stream uses the atom codec and
    /// that figure does not carry raw; otherwise the stored measurement.
    /// </summary>
    private LinkMeasurement Figure(DisplayFacts facts) =>
        readingBesideRaw is { } confirmed
        && (profile is not { Codec: CodecKind.Raw }
            || QualityPolicy.CarriesRaw(confirmed, facts.Panel))
            ? confirmed
            : measurement!;

    /// <summary>
    /// The computer's own codec failure outranks a link failure, and both outrank the policy
    /// verdict drawn from the figure.
    /// </summary>
    private RawQualification RawFor(DisplayFacts facts) =>
        failedCodecs.Contains(CodecKind.Raw) ? RawQualification.FailedInSession :
        rawFailedLinks.Contains(facts.Link) ? RawQualification.FailedWithDisplay :
        QualityPolicy.RawQualificationFor(Figure(facts), facts.Panel, rawConfirmed);

    private LinkMeasurement? StoredMeasurement(LinkKind link)
    {
        LinkMeasurement? figure = record?.Measurement(link);
        // A stored figure that is no longer reusable counts as none, so the caller measures again.
        return figure is not null && Reusable(figure) ? figure : null;
    }

    /// <summary>
    /// Reuse depends on the wall clock and the cable's current Thunderbolt speed, so a figure can
    /// lapse without any new measurement.
    /// </summary>
    private bool Reusable(LinkMeasurement figure) =>
        figure.IsReusable(ports.Clock.WallNow, ports.Links.Current.ThunderboltSpeed);

    /// <summary>
    /// The cable's negotiated speed, carried in a measurement this computer
    /// is about to show and store, as described in
    /// <see cref="LinkMeasurement.NegotiatedSpeed"/>'s docs. Only the
    /// Thunderbolt rung carries one; every other rung carries none.
    /// </summary>
    private LinkMeasurement WithCableSpeed(LinkMeasurement result) =>
        result with { NegotiatedSpeed = result.Link != LinkKind.Thunderbolt ? null : ports.Links.Current.ThunderboltSpeed };

    private void Finish(SpeedTestRun run, SpeedTestOutcome outcome)
    {
        // A run that was stopped or replaced may still report; only the run currently held may
        // finish.
        if (speedTest != run)
        {
            return;
        }
        // The run is stopped before its outcome is handled, so a handler that launches a new test
        // finds no test running.
        StopRun();
        switch (run.Purpose)
        {
            case SpeedTestPurpose.Confirmation:
                Confirmed(run, outcome);
                break;
            case SpeedTestPurpose.PathTest:
                PathMeasured(outcome);
                break;
            default:
                Measured(run, outcome);
                break;
        }
        // A Test connection asked while a measurement was still running
        // starts now, if the session is still held or streaming.
        if (speedTest is null && personTestWaiting && stage is SessionStage.Held or SessionStage.Streaming)
        {
            LaunchPersonTest();
        }
    }

    private void Measured(SpeedTestRun run, SpeedTestOutcome outcome)
    {
        switch (outcome)
        {
            // A measurement taken before any display was greeted is dropped without being adopted.
            case SpeedTestOutcome.Measured measured when display is not null:
                LinkMeasurement figure = BridgeFigure(
                    WithCableSpeed(measured.Measurement), display.Panel);
                SpeedTestResult result = QualityPolicy.SpeedTestResultFor(figure, display.Panel);
                shownTest = new SpeedTestState.Finished(result);
                ports.Analytics.Record(AnalyticsEvent.Summary(result));
                // A reading taken beside the uncompressed rung is kept apart; it neither replaces
                // the stored figure nor ends a waiting test.
                if (testBesideRaw)
                {
                    readingBesideRaw = figure;
                }
                else
                {
                    AdoptFigure(figure, display.Panel);
                    StopWaiting();
                }
                break;
            case SpeedTestOutcome.Failed failed:
                ports.Analytics.Record(new AnalyticsEvent.SpeedTestFailed(failed.Failure));
                // A person test the person cancels restores what was shown before it, falling back
                // to the failure when nothing was shown.
                shownTest = run.Purpose == SpeedTestPurpose.PersonTest && failed.Failure == SpeedTestFailure.Cancelled
                    ? replacedByPersonTest ?? new SpeedTestState.Failed(failed.Failure)
                    : new SpeedTestState.Failed(failed.Failure);
                // A failed session test marks the link as failing raw; the link is reported as
                // failed unless the person cancelled.
                if (run.Purpose == SpeedTestPurpose.SessionTest)
                {
                    rawFailedLinks.Add(run.Link);
                    if (failed.Failure != SpeedTestFailure.Cancelled)
                    {
                        hooks.LinkFailed(dialledLink);
                    }
                }
                break;
        }
        // The restore point serves one test only and is cleared whatever the outcome.
        replacedByPersonTest = null;
        ShowPicture();
    }

    /// <summary>
    /// On the Thunderbolt bridge, a figure that does not carry raw but whose
    /// burst reaches the panel's uncompressed rate and whose sustained rate
    /// comes within 80% of it loses its sustained rate, so the burst decides.
    /// </summary>
    private static LinkMeasurement BridgeFigure(LinkMeasurement figure, DisplayPanel panel)
    {
        // Example: with a need of 10 Gbit/s, a burst of 10 Gbit/s and a sustained rate of 8.5
        // Gbit/s qualify, since 8.5 reaches 80% of 10, which is 8; a sustained rate of 7.9 Gbit/s
        // does not.
        BitRate need = QualityPolicy.RawBitRate(panel);
        bool carries =
            figure.Link == LinkKind.Thunderbolt
            && panel.IsUsable
            && !QualityPolicy.CarriesRaw(figure, panel)
            && figure.BurstRate >= need
            && figure.SustainedRate is { } s && s.BitsPerSecond >= need.BitsPerSecond * 0.8;
        // Dropping the sustained rate leaves the burst to decide; other figures pass through
        // unchanged.
        return carries ? figure with { SustainedRate = null } : figure;
    }

    /// <summary>
    /// One figure the person is told to believe: the record adopts it,
    /// and the raw verdict moves with what it says.
    /// </summary>
    private void AdoptFigure(LinkMeasurement figure, DisplayPanel panel)
    {
        measurement = figure;
        readingBesideRaw = null;
        // Adopting a figure counts as confirming the rung whatever the figure says; only a figure
        // that carries raw lifts an earlier raw failure on its link.
        rawConfirmed = true;
        if (QualityPolicy.CarriesRaw(figure, panel))
        {
            rawFailedLinks.Remove(figure.Link);
        }
        StoreFigure(figure);
    }

    /// <summary>
    /// What the confirmation run said: a carried rate at or above the
    /// panel's uncompressed rate confirms the rung and stores the figure; a
    /// lower one still confirms it on a link that allows raw below that
    /// rate, once this computer has connected before. Otherwise a first
    /// display is measured afresh, and any other marks the link as failing
    /// raw.
    /// </summary>
    private void Confirmed(SpeedTestRun run, SpeedTestOutcome outcome)
    {
        // Read before anything else so that the branches below all judge the same first-connection
        // state.
        bool firstDisplay = !hasConnected;
        BitRate? carried = (outcome as SpeedTestOutcome.Confirmed)?.Carried;
        bool reachesRaw = carried is { } rate
            && display is { } panelOwner
            && rate >= QualityPolicy.RawBitRate(panelOwner.Panel);
        if (carried is { } measured
            && measurement is { } current
            && display is { } facts
            && (reachesRaw || (!firstDisplay && QualityPolicy.ConfirmsRawBelowRawRate(run.Link))))
        {
            rawConfirmed = true;
            // When the stored figure did not carry raw but the confirmation reached the raw rate,
            // the carried rate becomes a fresh burst-only figure timestamped now.
            if (reachesRaw && !QualityPolicy.CarriesRaw(current, facts.Panel))
            {
                AdoptFigure(
                    WithCableSpeed(current with { SustainedRate = null, BurstRate = measured, MeasuredAt = ports.Clock.WallNow }),
                    facts.Panel);
            }
            else if (reachesRaw && WithCableSpeed(current) is { } estimate && estimate != current)
            {
                AdoptFigure(estimate, facts.Panel);
            }
            ShowPicture();
            return;
        }
        // A first display whose confirmation fell short, other than by cancellation, discards the
        // figure and gets a full session test in its place.
        if (firstDisplay
            && outcome is not SpeedTestOutcome.Failed { Failure: SpeedTestFailure.Cancelled }
            && display is { } greetedFacts)
        {
            measurement = null;
            Launch(SpeedTestPurpose.SessionTest, greetedFacts, run.Connection);
            return;
        }
        // Every remaining case, a cancelled run included, marks the link as failing raw and shows
        // the picture uncompressed-free.
        rawFailedLinks.Add(run.Link);
        ShowPicture();
    }

    private void StoreFigure(LinkMeasurement figure)
    {
        if (record is not null)
        {
            SaveRecord(record.Storing(figure));
        }
    }

    private void ForgetConnectionTests()
    {
        // A path test is left running across the change; session and person tests are shown as
        // interrupted.
        if (speedTest is { Purpose: not SpeedTestPurpose.PathTest } running)
        {
            StopRun();
            if (running.Purpose is SpeedTestPurpose.SessionTest or SpeedTestPurpose.PersonTest)
            {
                ports.Analytics.Record(new AnalyticsEvent.SpeedTestFailed(SpeedTestFailure.Interrupted));
                shownTest = new SpeedTestState.Failed(SpeedTestFailure.Interrupted);
                replacedByPersonTest = null;
            }
        }
        holdsPicture = false;
        rawConfirmed = false;
        testBesideRaw = false;
        readingBesideRaw = null;
    }

    /// <summary>
    /// Every link's tests are redone: the next display's link deserves its
    /// own figure, not the settings a different cable negotiated.
    /// </summary>
    private void ResetSpeedTests()
    {
        FailWaitingTest(SpeedTestFailure.Unreachable);
        rawFailedLinks.Clear();
        testBesidePictureDue = false;
        measurement = null;
    }

    public void ReadStreamStatistics(bool writesLine) =>
        Post(() => OnReadStreamStatistics(writesLine));

    private void OnReadStreamStatistics(bool writesLine)
    {
        MonotonicInstant now = ports.Clock.Now;
        // With no stream, no memory or no reading, the readout is cleared so stale numbers are not
        // shown.
        if (stage != SessionStage.Streaming || profile is not { } running
            || StatisticsMemory() is not { } memory
            || ReadStatistics() is not { } raw)
        {
            hooks.Readout(id, null);
            return;
        }
        IncludeTileStatistics(raw);
        hooks.Readout(id, memory.Read(raw, running, now));
        // The first reading for a stream only opens the line; a line needs two readings to span a
        // window.
        if (lineOpened is not { } first)
        {
            lineOpened = (raw, ports.Usage.Read(), now);
            return;
        }
        if (!writesLine)
        {
            // Reading alone writes nothing and keeps the line's start.
            return;
        }
        ProcessUsage usageNow = ports.Usage.Read();
        ports.Log.Write(LogLevel.Info, "statistics", PictureStatisticsLine.Of(new PictureStatisticsWindow(
            id, now - first.Opened, display?.Link ?? LinkKind.Wifi, runningLevel.GetValueOrDefault(),
            running, first.Statistics, raw, first.Usage, usageNow)));
        // The line restarts at this reading, so successive lines cover windows that do not
        // overlap.
        lineOpened = (raw, usageNow, now);
        FollowEncoderLoad(first.Statistics, raw, now - first.Opened, running);
    }

    /// <summary>The picture the engine is carrying right now, when there is one.</summary>
    private StreamRun? CurrentStreamRun =>
        stream is { } running ? new StreamRun(running, generation) : null;

    /// <summary>
    /// The statistics memory for the running picture, opened anew whenever
    /// the picture changes; the next line then starts from its own first
    /// reading.
    /// </summary>
    private StreamStatisticsMemory? StatisticsMemory()
    {
        if (CurrentStreamRun is not { } run)
        {
            return null;
        }
        // A different stream or generation discards the memory and the open line, so no window
        // spans two pictures.
        if (statisticsMemory?.Run != run)
        {
            statisticsMemory = new StreamStatisticsMemory(run);
            lineOpened = null;
        }
        return statisticsMemory;
    }

    private void OnTestConnection()
    {
        // A session that cannot reach the display fails the test at once instead of queueing it.
        if (stage == SessionStage.Idle
            || waitingForWake || accessBlocked || sleeping)
        {
            shownTest = new SpeedTestState.Failed(SpeedTestFailure.Unreachable);
            return;
        }
        // A second request while one is shown running is ignored.
        if (shownTest.IsRunning)
        {
            return;
        }
        // What was shown is kept to return to if the test is cancelled.
        replacedByPersonTest = shownTest;
        shownTest = new SpeedTestState.Running(0, null);
        // One test at a time: otherwise it waits, for a limited time.
        if (stage is SessionStage.Held or SessionStage.Streaming && speedTest is null)
        {
            LaunchPersonTest();
        }
        else
        {
            personTestWaiting = true;
            timers.Arm(SessionTimer.PersonTestWait, SessionTimings.PersonTestWait, () =>
                FailWaitingTest(SpeedTestFailure.Unreachable));
        }
    }

    private void OnCancelSpeedTest()
    {
        if (personTestWaiting)
        {
            FailWaitingTest(SpeedTestFailure.Cancelled);
            return;
        }
        if (speedTest is { Purpose: SpeedTestPurpose.SessionTest or SpeedTestPurpose.PersonTest } running)
        {
            CancelRun(running);
            Finish(running, new SpeedTestOutcome.Failed(SpeedTestFailure.Cancelled));
        }
    }

    private void FailWaitingTest(SpeedTestFailure failure)
    {
        // Only a test actually waiting is failed; otherwise what is shown stays.
        if (StopWaiting())
        {
            replacedByPersonTest = null;
            shownTest = new SpeedTestState.Failed(failure);
        }
    }

    private void OnPictureFlows()
    {
        // One at a time: a Test connection behind a measurement still in
        // flight waits for that one to finish (see <see cref="Finish"/>).
        if (speedTest is null && display is { } facts && connection is { } running)
        {
            if (personTestWaiting)
            {
                LaunchPersonTest();
            }
            else if (testBesidePictureDue)
            {
                Launch(SpeedTestPurpose.SessionTest, facts, running);
            }
            // A beside-picture test is due only once; a waiting person test takes its place.
            testBesidePictureDue = false;
        }
    }

    private void LaunchPersonTest()
    {
        StopWaiting();
        Launch(SpeedTestPurpose.PersonTest, display, connection!.Value);
    }

    private void OnSpeedTestSent(SpeedTestSent sent)
    {
        SpeedTestRun? run = speedTest;
        if (run is null)
        {
            return;
        }
        SpeedTestStep? step = run.Sent(sent, ports.Clock.Now, ports.Clock.WallNow);
        // Once every step is sent and this test is still the one running, the report must arrive
        // within the slack or the run is interrupted.
        if (step is null && run.RunningTest == sent.Test)
        {
            ArmPhaseDeadline(run, SessionTimings.SpeedTestReportSlack);
        }
        Drive(run, step);
    }

    private void ArmPhaseDeadline(SpeedTestRun run, TimeSpan limit)
    {
        timers.Arm(SessionTimer.SpeedTest, limit, () =>
        {
            CancelRun(run);
            Finish(run, new SpeedTestOutcome.Failed(SpeedTestFailure.Interrupted));
        });
    }

    private void OnSpeedTestReport(SpeedTestReport report)
    {
        if (speedTest is { } run)
        {
            Drive(run, run.Reported(report, ports.Clock.Now, ports.Clock.WallNow));
        }
    }

    private void OnTimeReply(TimeReply reply, MonotonicInstant receivedAt)
    {
        if (speedTest is { } run)
        {
            Drive(run, run.Echoed(reply, receivedAt));
        }
    }

    /// <summary>
    /// The display still holds its half after a failed run: the cancellation
    /// tells it, instead of leaving it to notice on its own.
    /// </summary>
    private void CancelRun(SpeedTestRun run)
    {
        // A run that has not yet started a test has nothing to cancel on either side.
        if (run.RunningTest is { } test)
        {
            ports.SpeedTests.Cancel(run.Connection, test);
            ports.Connections.Send(run.Connection, new SpeedTestCancel(test));
        }
    }

    /// <summary>
    /// The test state to show: while a session or person test runs, its
    /// live progress and rate.
    /// </summary>
    private SpeedTestState ShownTest() => shownTest is SpeedTestState.Running
        && speedTest is { Purpose: SpeedTestPurpose.SessionTest or SpeedTestPurpose.PersonTest } running
        ? new SpeedTestState.Running(running.Progress, running.LiveRate)
        : shownTest;

    private void HoldPicture(bool held)
    {
        holdsPicture = held;
        ApplyHold();
    }

    /// <summary>
    /// The stream is held while the picture is held or the person is away.
    /// </summary>
    private bool HoldsStream => holdsPicture || isAway;

    /// <summary>
    /// Tells the running stream whether it is held.
    /// </summary>
    private void ApplyHold()
    {
        if (stream is { } running)
        {
            ports.Streams.Hold(running, HoldsStream);
        }
    }

    private EncoderOutcome? EncoderOutcomeReport =>
        stage == SessionStage.Streaming ? encoderOutcome : null;

    /// <summary>
    /// The encoding facts for the greeted display: the plan's inputs, the
    /// running codec while streaming, and whether the Good level is
    /// available.
    /// </summary>
    private EncodingFacts? EncodingReport()
    {
        if (display is not { } facts)
        {
            return null;
        }
        StreamPlanInputs inputs = PlanInputs(facts);
        CodecKind? codec = stage == SessionStage.Streaming ? profile?.Codec : null;
        // The Good level counts as available until a quality has been resolved.
        bool highestAllowed = quality is not { } resolved
            || resolved.Availability(QualityLevel.Highest).IsAvailable;
        return EncodingFactsPolicy.Of(inputs, codec, highestAllowed);
    }

    private void TilesPlanned(StreamProfile planned, QualityLevel level)
    {
        if (planned.Layer is not { } layer)
        {
            return;
        }
        if (layer.Reason is not null)
        {
            encoderOutcome = new EncoderOutcome(layer.Reason.Value, planned.Codec);
            ports.Analytics.Record(new AnalyticsEvent.Bc7Planned(
                layer.Mode, layer.Reason.Value, level, layer.DisplayClass));
        }
        if (layer.Mode != TileMode.None)
        {
            withdrawnByDisplay = false;
            ports.Log.Write(LogLevel.Info, "session", $"{id} gets BC7 tiles ({layer.Mode}) over {planned.Codec}");
        }
        else if (layer.Reason is { } reason)
        {
            ports.Log.Write(LogLevel.Info, "session", $"{id} gets no BC7 tiles: {reason}");
        }
    }

    private void TilesRefused(StreamProfile planned)
    {
        ports.Log.Write(LogLevel.Warning, "session", $"The BC7 tiles to {id} did not start; the {planned.Codec} stream goes on alone");
        tilesFailed = true;
        ShowPicture();
    }

    private void OnTilesStopped(EngineStream stopped)
    {
        // A stop from a replaced stream, or from a stream that carries no tiles, is ignored.
        if (stopped != stream || profile is not { Tiles: not TileMode.None })
        {
            return;
        }
        tilesFailed = true;
        tileDigest.Failed();
        ports.Analytics.Record(new AnalyticsEvent.Bc7EncodeFailed());
        TilesEndedInPlace(TileLayerReason.ComputerTooSlow);
        ports.Log.Write(LogLevel.Warning, "session", $"The BC7 tiles to {id} stopped; the session goes on with the video alone");
    }

    private void OnTileOfferChanged(TileOffer? previous, TileOffer? offer)
    {
        if (stream is not { } running || profile is not { } current)
        {
            return;
        }
        if (current.Tiles == TileMode.None)
        {
            // A plan without tiles is made again once the display, having
            // withdrawn them, newly offers full or layered tiles.
            if (withdrawnByDisplay && offer is { } offered
                && ((offered.Full && previous?.Full != true) || (offered.Layer && previous?.Layer != true)))
            {
                ports.Log.Write(LogLevel.Info, "session", $"{id} offers BC7 again; the stream is planned again");
                ShowPicture();
            }
            return;
        }
        // A withdrawal ends the tiles in place; the video stream is not restarted.
        if (offer is null || !Offers(offer, current.Tiles))
        {
            ports.Streams.WithdrawTiles(running);
            TilesEndedInPlace(TileLayerReason.NotOffered);
            withdrawnByDisplay = true;
            ports.Log.Write(LogLevel.Info, "session", $"{id} withdrew BC7 {current.Tiles}; the stream goes on with the video alone");
            return;
        }
        long rate = offer.ComposeRate.GetValueOrDefault();
        // The stored config and profile follow the new rate only when the engine accepted the
        // reconfiguration.
        if (rate != current.TileByteRate
            && streamConfig is { } config
            && ports.Streams.Reconfigure(running, config with { TileByteRate = rate }))
        {
            streamConfig = config with { TileByteRate = rate };
            profile = current with { TileByteRate = rate };
        }
    }

    private void TilesEndedInPlace(TileLayerReason reason)
    {
        if (profile is not { } current
            || current.Layer is not { Mode: not TileMode.None } layer
            || streamConfig is not { } config)
        {
            return;
        }
        profile = current with { Layer = layer with { Mode = TileMode.None, Reason = reason } };
        streamConfig = config with { Tiles = TileMode.None };
        encoderOutcome = new EncoderOutcome(reason, current.Codec);
    }

    private static bool Offers(TileOffer offer, TileMode mode) => mode switch
    {
        TileMode.Overlay or TileMode.OverlayYielding => offer.Layer,
        TileMode.OverlaySkip => offer.Layer && offer.Full,
        _ => offer.Full,
    };

    private System.Collections.Generic.IReadOnlyDictionary<ScaledEncodeProbe, ScaledEncodeCost> WithScaleCost(
        ScaledEncodeProbe probe)
    {
        ScaledEncodeCost cost = ports.Encoders.ScaleCost(probe);
        ports.Log.Write(LogLevel.Info, "session",
            $"{probe.Codec} from {probe.Source} into {probe.Raster} for {id}: {cost}");
        // A failure that may not recur is returned in a copy and never cached, so the probe is
        // tried again next time.
        if (cost is ScaledEncodeCost.Failed { Definitive: false })
        {
            return new Dictionary<ScaledEncodeProbe, ScaledEncodeCost>(scaleCosts) { [probe] = cost };
        }
        scaleCosts[probe] = cost;
        return scaleCosts;
    }

    private void NoteTileRole()
    {
        (EngineStream? Stream, CodecKind? Codec) role = (stream, stream is not null ? profile?.Codec : null);
        // The probe is told only when the stream or its codec changes, not on every call.
        if (role != notedTileRole)
        {
            notedTileRole = role;
            hooks.TileProbe.Follow(id, role.Codec);
        }
    }

    private void IncludeTileStatistics(StreamStatistics statistics)
    {
        if (stream is { } current)
        {
            tileDigest.Include(current, statistics);
        }
    }

    private void RecordTileSummary(TimeSpan sessionLength)
    {
        if (tileDigest.Summary(sessionLength) is { } summary)
        {
            ports.Analytics.Record(summary);
        }
    }

    private void ResetTiles()
    {
        tilesFailed = false;
        withdrawnByDisplay = false;
        encoderOutcome = null;
        tileDigest = new TileSessionDigest();
    }

    public void ProChanged(bool allowed) =>
        Post(() =>
        {
            // A repeat of the current permission is ignored so touch settings are not reapplied.
            if (allowed == isProAllowed)
            {
                return;
            }
            isProAllowed = allowed;
            input?.ProChanged(allowed);
            FollowTouchSettings();
        });

    public void ShowTextFocus(TextFocus focus) =>
        Post(() =>
        {
            if (TouchFacts() is not null && isPinnedControl)
            {
                Send(focus);
            }
        });

    private DisplayFacts? TouchFacts() =>
        stage > SessionStage.Held && display is { SharesTouch: true } facts ? facts : null;

    private bool IsPinned(ControlOpened opened) =>
        opened.IsSealed
        && opened.DisplayIdentity is { } identity
        && identity.Equals(trust.Identity(id));
}
