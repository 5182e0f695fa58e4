/*
 * Runs one smoothness check at a time. Start picks the current target and arms a deadline for the
 * pattern to appear. PatternShown then creates a recorder, shows the overlay and steps the motion
 * on the smoothness timer through Advance until it has run long enough. Finish turns the
 * recorder's measurement into a result kept in the record. Closed stream windows feed the recorder
 * as counts since the previous tally. Any break, such as a lost picture, a changed stream,
 * mirroring, a missing pattern or an empty measurement, ends the run through Interrupt with no
 * result.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One try to know how smooth a mirrored screen really is, on this computer and for one
/// supplier of its picture.
/// </summary>
internal sealed partial class SmoothnessCheck
{
    private readonly InstallationId _id;
    private readonly ComputerPorts _ports;
    private readonly MailboxTimers<SessionTimer> _timers;
    /// <summary>
    /// The stream being shown now, or null; a run's target stream is compared against it to notice
    /// a change.
    /// </summary>
    private readonly Func<SmoothnessStream?> _shownStream;
    private readonly Func<SmoothnessTarget?> _targetNow;
    private readonly Func<SmoothnessStream, SmoothnessCable, SmoothnessOptions> _optionsFor;
    private readonly Func<SmoothnessStream, SmoothnessSetup> _setupFor;
    /// <summary>
    /// Reads the still-open window's counters with the stream run they belong to, so Finish can
    /// count up to the moment it ends.
    /// </summary>
    private readonly Func<(StreamRun Run, StreamStatistics Statistics)?> _readStatistics;
    private readonly Action _showOverlay;
    private readonly SmoothnessRecord _record = new();
    /// <summary>
    /// The check in progress, null between checks; every handler checks it first and does nothing
    /// without it.
    /// </summary>
    private Run? _run;
    /// <summary>
    /// Incremented for each started check, so each run has its own number and callbacks carrying an
    /// older number can be told apart.
    /// </summary>
    private int _runs;
    /// <summary>
    /// The counters at the last closed window, kept even between checks, so the first window of a
    /// measurement has a base to subtract from.
    /// </summary>
    private (StreamRun Run, long FramesSent, long FramesReplaced, MonotonicInstant At)? _lastTally;

    public SmoothnessCheck(InstallationId id, ComputerPorts ports, MailboxTimers<SessionTimer> timers,
        Func<SmoothnessStream?> shownStream, Func<SmoothnessTarget?> targetNow,
        Func<SmoothnessStream, SmoothnessCable, SmoothnessOptions> optionsFor,
        Func<SmoothnessStream, SmoothnessSetup> setupFor,
        Func<(StreamRun, StreamStatistics)?> readStatistics, Action showOverlay)
    {
        _id = id;
        _ports = ports;
        _timers = timers;
        _shownStream = shownStream;
        _targetNow = targetNow;
        _optionsFor = optionsFor;
        _setupFor = setupFor;
        _readStatistics = readStatistics;
        _showOverlay = showOverlay;
    }

    /// <summary>There is a check going on, until its result is back.</summary>
    public bool IsRunning => _run is not null;

    /// <summary>
    /// True once PatternShown has made the recorder; before that the run is only waiting for its
    /// pattern.
    /// </summary>
    public bool IsMeasuring => _run?.Recorder is not null;

    /// <summary>The measured half of the check that is taking place, once it has begun being measured.</summary>
    public SmoothnessRecorder? Recorder => _run?.Recorder;

    /// <summary>The last finished result, if any.</summary>
    public FinishedSmoothness? Shareable => _record.Last;

    /// <summary>
    /// While running, progress comes from the stepped elapsed motion time against the
    /// settled-motion span; otherwise the record's state is reported.
    /// </summary>
    public DisplaySmoothness Report() => new(
        _run is null ? _record.State : new SmoothnessCheckState.Running(SmoothnessCheckProgress.After(
            _run.Elapsed, SmoothnessPolicy.SettledMotion)),
        _shownStream() is not null, null);

    /// <summary>
    /// Raise is passed along so a repeated Start can bring the pattern forward again.
    /// </summary>
    public SmoothnessPattern? Pattern() => _run is { } run
        ? new SmoothnessPattern(_id, run.Number, run.Target.Screen, run.Raise)
        : null;

    /// <summary>Begin a check of the stream over this cable.</summary>
    /// <remarks>Asking again while one is running raises its pattern instead; one check at a time.</remarks>
    public void Start(SmoothnessCable cable)
    {
        if (_run is { } current) { current.Raise++; return; }
        var target = _targetNow();
        if (target is null)
        {
            _ports.Log.Write(LogLevel.Info, "statistics",
                $"No smoothness check of {_id}: it shows no picture");
            return;
        }
        // Pre-increment makes the first run number 1.
        _run = new Run(++_runs, target, cable, _ports.Clock.Now);
        _record.CheckStarted();
        var stream = target.Stream;
        _ports.Analytics.Record(new AnalyticsEvent.SmoothnessCheckStarted(stream.Link, stream.Level, stream.Codec));
        _ports.Log.Write(LogLevel.Info, "statistics",
            $"Checking the smoothness of {_id}: {stream.Codec} at {stream.Level} over {stream.Link}");
        // A mirrored target cannot be measured, so the run ends at once; otherwise the pattern
        // must be reported shown before the deadline or the run is interrupted.
        if (target.IsMirrored) Interrupt(SmoothnessInterruption.Mirrored);
        else _timers.Arm(SessionTimer.Smoothness, SmoothnessPolicy.PatternDeadline,
            () => Interrupt(SmoothnessInterruption.PatternNotShown));
    }

    public void Stop(int? number)
    {
        // A null number stops whichever run is going, while a number from an earlier run is
        // ignored so it cannot end a newer one.
        if (_run is not { } current || number.HasValue && number != current.Number) return;
        End(current);
        _ports.Analytics.Record(new AnalyticsEvent.SmoothnessCheckStopped(
            SmoothnessStopReason.StoppedByUser, AnalyticsBuckets.Wait(_ports.Clock.Now - current.AskedAt)));
        _ports.Log.Write(LogLevel.Info, "statistics", $"The smoothness check of {_id} was stopped");
    }

    /// <summary>The pattern has reached the screen and the picture with it. Nothing can begin before this.</summary>
    public void PatternShown(int number)
    {
        // Only the current run, still waiting, reacts; a repeated notice after measuring began
        // would otherwise replace the recorder.
        if (_run is not { } current || current.Recorder is not null || current.Number != number) return;
        var target = _targetNow();
        if (target is null) { Interrupt(SmoothnessInterruption.PictureLost); return; }
        // A different stream ends the run first; otherwise Break looks at a noted interruption,
        // mirroring and a changed screen.
        var interrupted = target.Stream != current.Target.Stream
            ? SmoothnessInterruption.StreamChanged
            : Break(current, target);
        if (interrupted.HasValue) { Interrupt(interrupted.GetValueOrDefault()); return; }
        // The fresh target replaces the one chosen at Start, so later screen comparisons in Break
        // use it.
        current.Target = target;
        // The recorder's start instant is the base for every step time ArmNextStep computes.
        var recorder = current.Recorder = new SmoothnessRecorder(_ports.Clock.Now, target.Stream);
        _showOverlay();
        ArmNextStep(current, recorder);
    }

    public void PatternUnavailable(int number)
    {
        // Only the run with this number is interrupted; a late report from an earlier run does
        // nothing.
        if (_run?.Number == number) Interrupt(SmoothnessInterruption.PatternNotShown);
    }

    /// <summary>Which stream is being shown has changed — to another or to none.</summary>
    public void Follow()
    {
        var shown = _shownStream();
        // The record hears of every change, even when no check is running.
        _record.StreamShown(shown);
        if (_run is { } current && shown != current.Target.Stream)
            Interrupt(shown is null ? SmoothnessInterruption.PictureLost : SmoothnessInterruption.StreamChanged);
    }

    public void NoteBreak(SmoothnessInterruption interruption)
    {
        // Only the first noted break is kept, and it is acted on later, when Advance or
        // PatternShown calls Break.
        if (_run is { } current) current.Interruption ??= interruption;
    }

    /// <summary>A window of the measurement's stream has closed, with its counters as they then stood.</summary>
    /// <remarks>Counts since the last tally of the same run; another run counts from zero.</remarks>
    public void TallyClosed(StreamRun streamRun, StreamStatistics statistics)
    {
        var now = _ports.Clock.Now;
        // Counts reach a recorder only while measuring.
        if (_run?.Recorder is { } recorder) CountSince(recorder, streamRun, statistics, now);
        // The base moves on even with no recorder, so the next window counts only itself.
        _lastTally = (streamRun, statistics.FramesSent, statistics.FramesReplaced, now);
    }

    /// <summary>One step of the motion has passed: finish, or wait for the next.</summary>
    private void Advance()
    {
        // A step that fires after the run ended, or before measuring began, does nothing.
        if (_run is not { } current || current.Recorder is not { } recorder) return;
        var broken = Break(current, _targetNow());
        if (broken.HasValue) { Interrupt(broken.GetValueOrDefault()); return; }
        // With Step at one second, Elapsed goes 1 s, 2 s and so on until it reaches MotionSpan,
        // then grows by ReportPollInterval each step.
        current.Elapsed += NextStep(current.Elapsed);
        // The run finishes at LongestMotion at the latest, or earlier once MotionSpan has passed
        // and the recorder has seen the motion's reported end.
        if (current.Elapsed >= SmoothnessPolicy.LongestMotion
            || (current.Elapsed >= SmoothnessPolicy.MotionSpan && recorder.ReportedMotionEnd))
            Finish(current, recorder);
        else ArmNextStep(current, recorder);
    }

    /// <summary>Wait until the next step, counted from when the motion began.</summary>
    private void ArmNextStep(Run current, SmoothnessRecorder recorder) => _timers.Arm(SessionTimer.Smoothness,
        recorder.MotionStartedAt + current.Elapsed + NextStep(current.Elapsed) - _ports.Clock.Now, Advance);

    /// <summary>Whole seconds through the motion, then the report poll interval.</summary>
    private static TimeSpan NextStep(TimeSpan elapsed) => elapsed < SmoothnessPolicy.MotionSpan
        ? Step
        : SmoothnessPolicy.ReportPollInterval;

    private void Finish(Run current, SmoothnessRecorder recorder)
    {
        // The window still open is counted up to now.
        CountOpenTally(recorder);
        // An empty measurement yields no result and the run is interrupted instead.
        var measurement = recorder.Measurement();
        if (measurement is null) { Interrupt(SmoothnessInterruption.NothingMeasured); return; }
        End(current);
        var stream = current.Target.Stream;
        // Options depend on the stream and the cable; the wall clock, not the monotonic one, is
        // passed for the result.
        var result = SmoothnessPolicy.Result(measurement, stream, _optionsFor(stream, current.Cable), _ports.Clock.WallNow);
        _record.Finished(new FinishedSmoothness(Guid.NewGuid(), result, _setupFor(stream)));
        _ports.Analytics.Record(new AnalyticsEvent.SmoothnessCheckFinished(stream.Link, stream.Level, stream.Codec,
            result.Verdict, AnalyticsBuckets.FrameRate(measurement.WholeFramesPerSecond),
            AnalyticsBuckets.Frames(measurement.FramesDropped),
            measurement.Latency is { } latency ? AnalyticsBuckets.Latency(latency.Median) : null,
            measurement.DisplayWindows > 0));
        // Without reported latency, analytics get null and the log says so.
        var latencyText = measurement.Latency is { } measured
            ? $"{measured.Median.TotalMilliseconds:0.#} ms median, "
              + $"{measured.Percentile95.TotalMilliseconds:0.#} ms at the 95th percentile"
            : "no latency reported";
        _ports.Log.Write(LogLevel.Info, "statistics",
            $"Smoothness of {_id}: {result.Verdict}, {measurement.WholeFramesPerSecond} of "
            + $"{result.TargetFrameRate.FramesPerSecond} fps, {measurement.FramesDropped} dropped, "
            + $"{latencyText}, {measurement.DisplayWindows} Display windows");
    }

    private void CountOpenTally(SmoothnessRecorder recorder)
    {
        // Nothing is counted when no open window can be read.
        if (_readStatistics() is { } open) CountSince(recorder, open.Run, open.Statistics, _ports.Clock.Now);
    }

    private void CountSince(SmoothnessRecorder recorder, StreamRun streamRun, StreamStatistics statistics,
        MonotonicInstant now)
    {
        // Without an earlier tally there is no base, so this window is not counted.
        if (_lastTally is not { } last) return;
        // Within one stream run the counters keep growing: a base of 300 sent and a reading of 360
        // gives 60. After a new stream run the counters start again, so 360 counts in full.
        var (sent, replaced) = last.Run == streamRun ? (last.FramesSent, last.FramesReplaced) : (0L, 0L);
        // The window spans from the previous tally's instant to now.
        recorder.TallyClosed(statistics.FramesSent - sent, statistics.FramesReplaced - replaced, last.At, now);
    }

    /// <summary>End the check without a result.</summary>
    private void Interrupt(SmoothnessInterruption interruption)
    {
        // With no run this returns, so a second break reaching here is not recorded twice.
        if (_run is not { } current) return;
        End(current);
        // The record is given the stream shown now, which may differ from the run's.
        _record.Interrupted(interruption, _shownStream());
        _ports.Analytics.Record(new AnalyticsEvent.SmoothnessCheckStopped(StopReason(interruption),
            AnalyticsBuckets.Wait(_ports.Clock.Now - current.AskedAt)));
        _ports.Log.Write(LogLevel.Info, "statistics",
            $"The smoothness check of {_id} ended without a result: {interruption}");
    }

    /// <summary>What broke it, if anything noted or the target has changed since.</summary>
    private static SmoothnessInterruption? Break(Run current, SmoothnessTarget? target)
        => current.Interruption ?? target switch
        {
            null => null,
            { IsMirrored: true } => SmoothnessInterruption.Mirrored,
            var other when other.Screen != current.Target.Screen => SmoothnessInterruption.PatternNotShown,
            _ => null,
        };

    /// <summary>
    /// Interruptions without a matching stop reason, NothingMeasured among them, are reported as
    /// NothingMeasured.
    /// </summary>
    private static SmoothnessStopReason StopReason(SmoothnessInterruption interruption) => interruption switch
    {
        SmoothnessInterruption.PictureLost => SmoothnessStopReason.PictureLost,
        SmoothnessInterruption.StreamChanged => SmoothnessStopReason.StreamChanged,
        SmoothnessInterruption.PatternNotShown => SmoothnessStopReason.PatternNotShown,
        SmoothnessInterruption.Mirrored => SmoothnessStopReason.Mirrored,
        _ => SmoothnessStopReason.NothingMeasured,
    };

    /// <summary>
    /// One check's state, from Start until End; Start and Stop never run two at once.
    /// </summary>
    private sealed class Run(int number, SmoothnessTarget target, SmoothnessCable cable, MonotonicInstant askedAt)
    {
        public int Number { get; } = number;
        public SmoothnessCable Cable { get; } = cable;
        public MonotonicInstant AskedAt { get; } = askedAt;
        /// <summary>
        /// Settable because PatternShown swaps in the target seen when the pattern appeared.
        /// </summary>
        public SmoothnessTarget Target { get; set; } = target;
        public SmoothnessRecorder? Recorder { get; set; }
        /// <summary>
        /// The first noted break, which Break returns ahead of any target check.
        /// </summary>
        public SmoothnessInterruption? Interruption { get; set; }
        /// <summary>
        /// Motion time on the step grid, not measured time, so timer lateness does not shift later
        /// steps.
        /// </summary>
        public TimeSpan Elapsed { get; set; }
        /// <summary>
        /// How many times Start was asked again during this run.
        /// </summary>
        public int Raise { get; set; }
    }

    /// <summary>
    /// The step size through the motion, before polling for its end.
    /// </summary>
    private static readonly TimeSpan Step = TimeSpan.FromSeconds(1);
}
