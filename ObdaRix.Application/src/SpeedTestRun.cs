/*
 * Runs one link speed test as a state machine. The caller calls Start, then passes in timer ticks,
 * probe echoes, sent summaries and reports, and each call returns the next step or null. The
 * stage, the current phase plan and its pending sent summary and report are shared by all these
 * entry points. Progress advances by each phase's share of the estimated total test time.
 */
using ObdaRix.Domain;
using ObdaRix.Wire;
using PixelLayout = ObdaRix.Domain.PixelLayout;

namespace ObdaRix.Application;

// One run measures a link: probes come first, then calibration bursts give a rate
// estimate that sizes the sustained and paced bursts. The report's arrivals pair back
// with the sent burst start times through the test numbers. A cable gets eight clock
// probes; any other link gets stall probes instead. Every phase waits for both its
// sent summary and its report before the next begins.
internal sealed class SpeedTestRun
{
    /// <summary>
    /// Passed as the stream index in every start message.
    /// </summary>
    public const int StreamIndex = 15;
    public const int TestNumbers = 4;
    /// <summary>
    /// Default burst size and the lower clamp for raw-frame-sized bursts.
    /// </summary>
    public const int NetworkBurstBytes = 512 * 1024;

    /// <summary>
    /// Upper clamp for raw-frame-sized bursts.
    /// </summary>
    private const int MaximumBurstBytes = 256 * 1024 * 1024;
    private const int ClockProbes = 8;
    private const int StallProbes = 250;
    private const int CalibrationBursts = 4;
    private const int ConfirmationBursts = 8;

    // A measured rate of at least one over this share of the raw stream's rate
    // is measured with raw-frame-sized bursts.
    private const int RawBurstRateShare = 2;

    // Progress reached once every phase has been measured.
    private const double MeasuredFraction = 0.95;

    private static readonly TimeSpan ClockProbeSpacing = TimeSpan.FromMilliseconds(25);
    private static readonly TimeSpan StallProbeSpacing = TimeSpan.FromMilliseconds(10);
    private static readonly TimeSpan EchoWait = TimeSpan.FromMilliseconds(500);

    private static readonly TimeSpan PhaseBudget = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan PacedSpacing = TimeSpan.FromTicks(166_666); // 60 per second
    private static readonly TimeSpan CalibrationTime = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// The sustained phase never sends fewer bursts than there are clock probes, which is eight.
    /// </summary>
    private static readonly (int Low, int High) SustainedBursts = (ClockProbes, 240);
    private static readonly (int Low, int High) PacedBursts = (12, 90);

    private enum Stage { Probing, AwaitingEchoes, Calibration, Sustained, Paced, Confirmation }

    private EngineSession connection;
    private LinkKind link;
    private DisplayPanel panel;
    private uint frameLimit;
    private readonly List<ProbeEcho> probes;

    private Stage stage;
    private int nextTest;
    private SpeedTestPlan? phase;
    private SpeedTestSent? sent;
    private SpeedTestReport? report;
    private MonotonicInstant startedAt;
    private long offset;
    private BitRate? estimate;
    private IReadOnlyList<BurstTiming> sustained = Array.Empty<BurstTiming>();
    private double sustainedEnd;

    public SpeedTestRun(
        SpeedTestPurpose purpose, EngineSession connection, LinkKind link, DisplayPanel panel,
        uint frameLimit, int firstTest, MonotonicInstant startedAt)
    {
        this.connection = connection;
        this.link = link;
        this.panel = panel;
        this.frameLimit = frameLimit;
        this.startedAt = startedAt;
        probes = new List<ProbeEcho>();
        // A confirmation run skips probing and calibration and goes straight to a single phase.
        stage = purpose == SpeedTestPurpose.Confirmation ? Stage.Confirmation : Stage.Probing;
        nextTest = firstTest;
        Purpose = purpose;
    }

    public SpeedTestPurpose Purpose { get; }
    public EngineSession Connection => connection;
    public LinkKind Link => link;
    public int? RunningTest => phase?.Test;
    public double Progress { get; private set; }
    public BitRate? LiveRate { get; private set; }

    // A cable gets eight clock probes; any other link gets the more numerous stall probes.
    private (int Probes, TimeSpan Spacing) ProbePlan =>
        LinkKinds.IsCable(link) ? (ClockProbes, ClockProbeSpacing) : (StallProbes, StallProbeSpacing);

    public SpeedTestStep? Start(MonotonicInstant now) =>
        stage == Stage.Confirmation ? StartPhase(ConfirmationBursts, RawBurstBytes()) : NextProbe(now);

    public static SpeedTestStart StartMessage(SpeedTestPlan plan)
    {
        // The spacing is sent in whole microseconds, with any fraction dropped; PacedSpacing
        // becomes 16666.
        return new SpeedTestStart(plan.Test, StreamIndex, plan.Bursts, plan.BurstBytes, (long)plan.Spacing.TotalMicroseconds);
    }

    /// <summary>
    /// Probes are sent until the plan's count is reached. If any echo is still missing, the run
    /// waits EchoWait once, and the next tick calibrates with whatever echoes arrived.
    /// </summary>
    public SpeedTestStep? Tick(MonotonicInstant now) => stage switch
    {
        Stage.Probing when probes.Count < ProbePlan.Probes => NextProbe(now),
        Stage.Probing when probes.Any(probe => probe.Answer is null) => AwaitEchoes(),
        Stage.Probing or Stage.AwaitingEchoes => Calibrate(),
        _ => null,
    };

    public SpeedTestStep? Echoed(TimeReply reply, MonotonicInstant receivedAt)
    {
        // Clamping before the cast stops a probe number outside the int range from wrapping into a
        // valid index; -1 and Count both fail the range check below.
        var index = (int)Math.Clamp(reply.Probe, -1, probes.Count);
        // Echoes for an unknown probe, with a mismatched send time, or arriving after probing has
        // ended are ignored.
        if (stage is not (Stage.Probing or Stage.AwaitingEchoes) || index < 0 || index >= probes.Count
            || probes[index].Sent != reply.ProbeSent)
        {
            return null;
        }

        probes[index] = probes[index] with
        {
            Answer = new ClockEcho(reply.ProbeSent, reply.Received, reply.Sent, receivedAt.Nanoseconds),
        };
        // Only the wait stage calibrates as soon as the last echo arrives; during probing, Tick
        // handles that.
        return stage == Stage.AwaitingEchoes && probes.All(probe => probe.Answer is not null)
            ? Calibrate()
            : null;
    }

    public SpeedTestStep? Sent(SpeedTestSent value, MonotonicInstant now, DateTimeOffset wallNow)
    {
        // Summaries for other test numbers are dropped. After Finish clears the phase, every later
        // summary is dropped.
        if (phase?.Test != value.Test)
        {
            return null;
        }
        // The summary and the report can arrive in either order, and PhaseDone acts only once it
        // holds both.
        sent = value;
        return PhaseDone(now, wallNow);
    }

    public SpeedTestStep? Reported(SpeedTestReport value, MonotonicInstant now, DateTimeOffset wallNow)
    {
        if (phase?.Test != value.Test)
        {
            return null;
        }
        report = value;
        return PhaseDone(now, wallNow);
    }

    private SpeedTestStep NextProbe(MonotonicInstant now)
    {
        // The probe's index in the list is its probe number, and its send time is stored so the
        // echo can be matched.
        probes.Add(new ProbeEcho(now.Nanoseconds));
        // Progress grows linearly to ProbedEnd as probes are sent.
        Progress = ProbedEnd() * probes.Count / ProbePlan.Probes;
        return new SpeedTestStep.Probe(new TimeProbe(probes.Count - 1, now.Nanoseconds), ProbePlan.Spacing);
    }

    private SpeedTestStep? AwaitEchoes()
    {
        stage = Stage.AwaitingEchoes;
        return new SpeedTestStep.Wait(EchoWait);
    }

    private SpeedTestStep? Calibrate()
    {
        // Without a computed clock offset the run cannot go on and fails as interrupted.
        if (SpeedTestAnalysis.ComputerMinusDisplay(probes) is not { } value)
        {
            return Failed(SpeedTestFailure.Interrupted);
        }
        offset = value;
        stage = Stage.Calibration;
        Progress = ProbedEnd();
        // With no rate yet, a cable between computers still gets raw-frame bursts; any other link
        // gets NetworkBurstBytes.
        return StartPhase(CalibrationBursts, BurstBytes(null));
    }

    private SpeedTestStep? PhaseDone(MonotonicInstant now, DateTimeOffset wallNow)
    {
        // Failures are checked before both halves are required, so a failed send or a bad report
        // ends the run without waiting for the other half.
        if (sent is { Outcome: not SpeedTestSendOutcome.Sent })
        {
            return Failed(SpeedTestFailure.Interrupted);
        }
        if (report?.Outcome is { } outcome && outcome != "completed")
        {
            return Failed(outcome == "cancelled" ? SpeedTestFailure.Cancelled : SpeedTestFailure.Interrupted);
        }
        if (sent is null || report is null || phase is not { } plan)
        {
            return null;
        }
        // Each arrival is paired with its burst's send start through its first element. Arrivals
        // that point past the recorded starts are dropped.
        var timings = report.Arrivals
            .Where(arrival => arrival[0] < sent.BurstStarts.Count)
            .Select(arrival => new BurstTiming(plan.BurstBytes, sent.BurstStarts[(int)arrival[0]], arrival[1], arrival[2]))
            .ToList();
        if (timings.Count == 0)
        {
            return Failed(SpeedTestFailure.Interrupted);
        }
        switch (stage)
        {
            case Stage.Confirmation:
                // A confirmation run reports only the fastest single burst rate.
                return SpeedTestAnalysis.FastestBurstRate(timings) is { } confirmed
                    ? Finish(new SpeedTestOutcome.Confirmed(confirmed))
                    : Failed(SpeedTestFailure.Interrupted);
            case Stage.Calibration:
                // If no rate comes out, the estimate stays null. BurstCount then takes the
                // sustained maximum of 240 bursts.
                estimate = SpeedTestAnalysis.ArrivalRate(timings);
                LiveRate = estimate;
                stage = Stage.Sustained;
                var bytes = BurstBytes(estimate);
                // Calibration's share is counted now, with the burst phases still budgeted at
                // their unmeasured times.
                Progress = ProgressEnd(ProbedEnd(), CalibrationTime, UnmeasuredBurstsTime());
                // The bar left after calibration is split between the sustained and paced phases,
                // using their expected times at the estimated rate.
                sustainedEnd = ProgressEnd(
                    Progress,
                    PhaseTime(estimate, bytes, TimeSpan.Zero, SustainedBursts),
                    PhaseTime(estimate, bytes, PacedSpacing, PacedBursts));
                return StartPhase(BurstCount(estimate, bytes, TimeSpan.Zero, SustainedBursts), bytes);
            case Stage.Sustained:
                sustained = timings;
                var measured = SpeedTestAnalysis.ArrivalRate(timings);
                // If the sustained phase gives no rate, the calibration estimate sizes the paced
                // phase.
                var rate = measured ?? estimate;
                LiveRate = rate;
                stage = Stage.Paced;
                Progress = sustainedEnd;
                var pacedBytes = BurstBytes(rate);
                return StartPhase(BurstCount(rate, pacedBytes, PacedSpacing, PacedBursts),
                    pacedBytes, PacedSpacing);
            default:
                // This branch is the paced phase, the last measured one.
                Progress = MeasuredFraction;
                // Elapsed time runs from the start instant given to the constructor.
                return SpeedTestAnalysis.Measurement(new SpeedTestSamples(
                    link, probes, sustained, timings, offset, now - startedAt, wallNow)) is { } measurement
                    ? Finish(new SpeedTestOutcome.Measured(measurement))
                    : Failed(SpeedTestFailure.Interrupted);
        }
    }

    private SpeedTestStep StartPhase(int bursts, int bytes, TimeSpan spacing = default)
    {
        // Each phase takes a fresh test number. Clearing sent and report stops results from the
        // previous phase from completing this one.
        phase = new SpeedTestPlan(nextTest++, bursts, bytes, spacing, frameLimit);
        sent = null;
        report = null;
        return new SpeedTestStep.Phase(phase);
    }

    private SpeedTestStep Failed(SpeedTestFailure failure) => Finish(new SpeedTestOutcome.Failed(failure));

    private SpeedTestStep Finish(SpeedTestOutcome outcome)
    {
        // A cleared phase makes RunningTest null and causes later summaries and reports to be
        // ignored.
        phase = null;
        return new SpeedTestStep.Finished(outcome);
    }

    private int BurstBytes(BitRate? measured)
    {
        // A cable between computers always uses raw-frame bursts, whatever the rate.
        if (LinkKinds.IsCableBetweenComputers(link))
        {
            return RawBurstBytes();
        }
        // For example, if the panel's raw bit rate is 4 Gbit/s, a measured rate of 2 Gbit/s or
        // more switches to raw-frame bursts.
        var measuredOverDisplay = measured is { } rate && panel.IsUsable
            && rate.BitsPerSecond >= QualityPolicy.RawBitRate(panel).BitsPerSecond / RawBurstRateShare;
        return measuredOverDisplay
            ? RawBurstBytes()
            : NetworkBurstBytes;
    }

    /// <summary>
    /// The raw frame size is kept between 512 KiB and 256 MiB. An unusable panel gives 0, which is
    /// clamped up to NetworkBurstBytes.
    /// </summary>
    private int RawBurstBytes() => (int)Math.Clamp(
        panel.IsUsable
            ? PixelLayouts.RawFrameByteCount(PixelLayout.Bgra,
                QualityPolicy.RawStreamBound(panel)).Bytes
            : 0L,
        NetworkBurstBytes, MaximumBurstBytes);

    // Enough bursts to fill the phase budget at this interval, kept within the range.
    private static int BurstCount(BitRate? rate, int bytes, TimeSpan spacing, (int Low, int High) range)
    {
        // For example, at 100 Mbit/s with 524288 bytes, the interval is about 41.9 ms, and 1 s
        // divided by 41.9 ms truncates to 23 bursts. A zero interval, meaning no rate and no
        // spacing, takes the maximum.
        var interval = Interval(rate, bytes, spacing);
        return interval <= TimeSpan.Zero
            ? range.High
            : (int)Math.Clamp(PhaseBudget / interval, range.Low, range.High);
    }

    private static TimeSpan Interval(BitRate? rate, int bytes, TimeSpan spacing)
    {
        // Serialisation time is the burst's bits divided by the rate. An unknown or zero rate
        // counts as no time.
        var serialisation = rate is { BitsPerSecond: > 0 } value
            ? TimeSpan.FromSeconds(bytes * 8.0 / value.BitsPerSecond)
            : TimeSpan.Zero;
        // A burst cannot start faster than it can be sent or faster than the pacing gap allows. At
        // 1 Gbit/s, 4.2 ms loses to the 16.7 ms paced gap.
        return serialisation > spacing ? serialisation : spacing;
    }

    private static TimeSpan PhaseTime(BitRate? rate, int bytes, TimeSpan spacing, (int Low, int High) range)
    {
        var interval = Interval(rate, bytes, spacing);
        // Because the count is clamped, the phase can run under or over the one-second budget. A
        // zero interval is charged the full budget.
        return interval <= TimeSpan.Zero
            ? PhaseBudget
            : interval * BurstCount(rate, bytes, spacing, range);
    }

    // Before a rate is known, the burst phases are budgeted at the network burst size.
    private static TimeSpan UnmeasuredBurstsTime() =>
        PhaseTime(null, NetworkBurstBytes, TimeSpan.Zero, SustainedBursts)
        + PhaseTime(null, NetworkBurstBytes, PacedSpacing, PacedBursts);

    /// <summary>
    /// For a cable, 200 ms of probing against 2.1 s remaining gives about 0.083. For stall probes,
    /// 2.5 s gives about 0.516.
    /// </summary>
    private double ProbedEnd() => ProgressEnd(
        0,
        ProbePlan.Spacing * ProbePlan.Probes,
        CalibrationTime + UnmeasuredBurstsTime());

    // The phase gets its time's share of the bar left between start and the measured fraction.
    private static double ProgressEnd(double start, TimeSpan phase, TimeSpan rest)
    {
        var total = phase + rest;
        // If neither time is positive, progress jumps straight to the measured fraction.
        return total <= TimeSpan.Zero ? MeasuredFraction : start + (MeasuredFraction - start) * (phase / total);
    }
}
