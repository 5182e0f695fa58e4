using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A measurement we record to help improve app quality. Each one is an explicit
/// decision to measure something specific — there's no general-purpose way to
/// record arbitrary data. Every value here is something we've decided is safe and
/// useful to measure.
/// </summary>
public abstract partial record AnalyticsEvent
{
    /// <summary>
    /// We used IPv4 instead of IPv6 for one of the link's checks. Recording this
    /// tells us whether real hardware ever actually needs IPv4 or whether it's
    /// only ever a fallback in tests.
    /// </summary>
    public sealed record IPv4FallbackUsed(
        LinkKind Link,
        IPv4FallbackReason Reason) : AnalyticsEvent;

    /// <summary>
    /// The secondary device didn't respond to an IPv6 discovery check. Records
    /// which link it was and what kind of reply, if any, came back.
    /// </summary>
    public sealed record DisplayNotAnswering(
        LinkKind Link,
        NeighborReply Reply) : AnalyticsEvent;

    /// <summary>
    /// The streaming quality changed. Lets us see how often real links need to
    /// drop quality and for what reason.
    /// </summary>
    public sealed record QualityChanged(
        QualityLevel From,
        QualityLevel To,
        QualityChangeCause Cause) : AnalyticsEvent;

    /// <summary>
    /// The speed test finished and returned a recommendation. Records the verdict
    /// and the measured buckets as a data point only.
    /// </summary>
    public sealed record SpeedTestFinished(
        LinkKind Link,
        SpeedTestVerdict Verdict,
        QualityLevel Recommendation,
        LinkSpeedBucket? SustainedRate,
        LinkSpeedBucket BurstRate,
        LatencyBucket MedianDelay,
        bool HasPeriodicStalls) : AnalyticsEvent;

    /// <summary>
    /// The speed test failed before reaching any conclusion about the link's
    /// capacity. Distinct from <see cref="SpeedTestFinished"/>.
    /// </summary>
    public sealed record SpeedTestFailed(
        SpeedTestFailure Failure) : AnalyticsEvent;

    /// <summary>
    /// The smoothness test is starting. Lets us correlate the test's outcome with
    /// the link, quality and codec it was run against.
    /// </summary>
    public sealed record SmoothnessCheckStarted(
        LinkKind Link,
        QualityLevel Quality,
        CodecKind Codec) : AnalyticsEvent;

    /// <summary>
    /// The smoothness test finished and returned a verdict. Records the verdict and
    /// how it was reached as a data point only. <paramref name="Latency"/> is null
    /// when the verdict was reached without any latency being measured.
    /// </summary>
    public sealed record SmoothnessCheckFinished(
        LinkKind Link,
        QualityLevel Quality,
        CodecKind Codec,
        SmoothnessVerdict Verdict,
        FrameRateBucket FrameRate,
        FrameCountBucket FramesDropped,
        LatencyBucket? Latency,
        bool MeasuredOnDisplay) : AnalyticsEvent;
}
