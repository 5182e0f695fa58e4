using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// An event the host reports. The vocabulary is deliberately small and every
/// payload is a closed type: no display resolution, no machine name, no pairing
/// details, no free text. Where a number exists, it has already been bucketed.
/// </summary>
public abstract partial record AnalyticsEvent
{
    public sealed record ComputerSessionStartFailed(
        SessionFailure Failure,
        LinkKind Link) : AnalyticsEvent;

    /// <summary>
    /// Length and frame count arrive already bucketed; a raw duration or count would break the
    /// closed, bucketed payload rule.
    /// </summary>
    public sealed record ComputerSessionEnded(
        LinkKind Link,
        QualityLevel Quality,
        SessionLengthBucket Length,
        SessionEndCause EndCause,
        FrameCountBucket FramesReplaced,
        bool Encrypted,
        AnalyticsEncoding Encoding) : AnalyticsEvent;

    public sealed record DisplayIncompatible(UpdateRequirement Requirement) : AnalyticsEvent;

    /// <summary>
    /// Carries no fields, so nothing about the missing display is reported beyond its absence.
    /// </summary>
    public sealed record DisplayNotFound : AnalyticsEvent;

    public sealed record DisplayForgotten : AnalyticsEvent;

    public sealed record AttentionRaised(AttentionKind Kind) : AnalyticsEvent;

    public sealed record CableOfferAccepted : AnalyticsEvent;

#if false // declared in AnalyticsEvent.Measurements.cs
    /// <summary>
    /// Carries only the link kind and a fixed fallback reason, so the event records that the older
    /// protocol was used without any address or network detail.
    /// </summary>
    public sealed record IPv4FallbackUsed(LinkKind Link, IPv4FallbackReason Reason) : AnalyticsEvent;
#endif
}
