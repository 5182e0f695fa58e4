using ObdaRix.Domain;

namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent {

#if false // declared in AnalyticsEvent.Measurements.cs
    public sealed partial record SmoothnessCheckFinished : AnalyticsEvent {
        public FrameRateBucket FrameRate { get => ayk; init => ayk = value; }

        public FrameCountBucket FramesDropped { get => ayl; init => ayl = value; }

        /// <summary>
        /// Null means no latency bucket was recorded for this check, distinct from any bucket
        /// value.
        /// </summary>
        public LatencyBucket? Latency { get => aym; init => aym = value; }

        public bool MeasuredOnDisplay { get => ayn; init => ayn = value; }

        /// <summary>
        /// Positional order is the contract for tuple-style deconstruction; reordering or inserting
        /// outputs silently rebinds existing callers' variables of matching types.
        /// </summary>
        public void Deconstruct(
            out LinkKind Link,
            out QualityLevel Quality,
            out CodecKind Codec,
            out SmoothnessVerdict Verdict,
            out FrameRateBucket FrameRate,
            out FrameCountBucket FramesDropped,
            out LatencyBucket? Latency,
            out bool MeasuredOnDisplay) {
            // Link, Quality, Codec and Verdict are read from members declared in another part of
            // this partial record.
            Link = this.Link;
            Quality = this.Quality;
            Codec = this.Codec;
            Verdict = this.Verdict;
            FrameRate = this.FrameRate;
            FramesDropped = this.FramesDropped;
            Latency = this.Latency;
            MeasuredOnDisplay = this.MeasuredOnDisplay;
        }
    }
#endif

    /// <summary>
    /// After records how long the check ran before stopping, as a coarse bucket rather than a raw
    /// duration.
    /// </summary>
    public sealed record SmoothnessCheckStopped(
        SmoothnessStopReason Reason,
        WaitBucket After
    ) : AnalyticsEvent;

    public sealed record SmoothnessShareOffered : AnalyticsEvent;

    public sealed record SmoothnessShareDeclined : AnalyticsEvent;

    public sealed record SmoothnessShareSent(SmoothnessShareSource Source) : AnalyticsEvent;

    public sealed record SmoothnessShareFailed(SmoothnessShareSource Source, SmoothnessShareFailure Reason) : AnalyticsEvent;

    public sealed record SoundStarted(LinkKind Link, SoundOutputClass Output) : AnalyticsEvent;

    public sealed partial record SoundUnavailable(SoundUnavailableReason Reason) : AnalyticsEvent;
}
