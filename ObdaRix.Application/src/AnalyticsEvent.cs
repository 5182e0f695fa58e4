using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The things the user can do (and a couple the app reports). One sendable event per value.
/// </summary>
public abstract partial record AnalyticsEvent
{
    /// <summary>
    /// The private constructor limits derivation to records nested in this type, so the set of
    /// events is closed.
    /// </summary>
    private AnalyticsEvent()
    {
    }

    /// <summary>
    /// Any codec other than Raw or H264 is reported as HEVC.
    /// </summary>
    internal static AnalyticsEncoding EncodingOf(StreamProfile profile)
    {
        // A nonzero tile count marks a tiled stream, whatever its sign.
        var tiled = profile.Tiles != 0;
        // Raw has no tiled label, so a tiled raw stream reports as plain Raw.
        return profile.Codec switch
        {
            CodecKind.Raw => AnalyticsEncoding.Raw,
            CodecKind.H264 => tiled ? AnalyticsEncoding.H264Bc7 : AnalyticsEncoding.H264,
            _ => tiled ? AnalyticsEncoding.HevcBc7 : AnalyticsEncoding.Hevc,
        };
    }

    /// <summary>Buckets the measured speeds and latency so the event carries fixed values only.</summary>
    public static SpeedTestFinished Summary(SpeedTestResult result)
    {
        var measurement = result.Measurement;
        // Sustained rate is optional and stays null when not measured, while burst rate and median
        // delay are always bucketed.
        return new SpeedTestFinished(
            measurement.Link,
            result.Verdict,
            result.Recommendation,
            measurement.SustainedRate is { } sustained ? AnalyticsBuckets.Speed(sustained) : null,
            AnalyticsBuckets.Speed(measurement.BurstRate),
            AnalyticsBuckets.Latency(measurement.Delay.Median),
            measurement.HasPeriodicStalls);
    }

    /// <summary>Which screen is on.</summary>
    public sealed record ScreenAppeared(AnalyticsScreen Screen) : AnalyticsEvent();

    /// <summary>The transfer window opened, and why.</summary>
    public sealed record TransfersAppeared(TransfersWindowTrigger Trigger) : AnalyticsEvent();

    /// <summary>An onboarding page showed.</summary>
    public sealed record OnboardingStepAppeared(OnboardingStep Step, OnboardingFlow Flow) : AnalyticsEvent();

    /// <summary>An onboarding page was completed.</summary>
    public sealed record OnboardingStepCompleted(OnboardingStep Step, OnboardingFlow Flow) : AnalyticsEvent();

    /// <summary>The camera choice made during onboarding.</summary>
    public sealed record OnboardingCameraChosen(bool IsOn) : AnalyticsEvent();

    /// <summary>The user chose to set up the display later, and from which page.</summary>
    public sealed record OnboardingDisplayLater(OnboardingStep From, bool SawDisplay) : AnalyticsEvent();

    /// <summary>What the onboarding permissions step ended as.</summary>
    public sealed record OnboardingProStepFinished(bool? AccessibilityGranted, bool? FilesOn) : AnalyticsEvent();
}
