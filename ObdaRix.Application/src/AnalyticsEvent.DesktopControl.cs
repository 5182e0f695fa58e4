/*
 * Declares analytics events for display wake, picture-in-picture, desktop control, updates, review
 * prompts, feedback mail and brightness. Each is a sealed subtype nested in the partial
 * AnalyticsEvent record, and carries at most one value.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent
{
    public sealed record DisplayWakeFinished(DisplayWakeOutcome Outcome) : AnalyticsEvent;

    public sealed record PictureInPictureRequested(bool On) : AnalyticsEvent;

    public sealed record DesktopControlStarted(DesktopControlStartOutcome Outcome) : AnalyticsEvent;

    public sealed record DesktopControlEnded(DesktopControlEndReason Reason) : AnalyticsEvent;

    public sealed record DesktopControlGesture(DesktopGestureAction Action) : AnalyticsEvent;

    /// <summary>
    /// These records declare no members, so any two instances of one of them compare equal by
    /// value.
    /// </summary>
    public sealed record UpdateRequested() : AnalyticsEvent;

    public sealed record ReviewPromptAnswered(bool Liked) : AnalyticsEvent;

    public sealed record ReviewLinkOpened() : AnalyticsEvent;

    public sealed record FeedbackMailOpened() : AnalyticsEvent;

    public sealed record DisplayBrightnessAdjusted() : AnalyticsEvent;
}
