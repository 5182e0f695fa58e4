namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>
/// One row of the local, anonymous usage tally: the catalogue of
/// every signal the app counts. Each variant is a *flag* flip
/// (<see cref="LowLatencyChanged"/>, <see cref="KeepsMotionSmoothChanged"/>,
/// <see cref="FilesSwitched"/>); a one-shot (<see cref="SettingsReset"/>,
/// <see cref="FilesAccessAsked"/>, <see cref="FilesTransferCancelled"/>,
/// <see cref="FilesTransferPrioritized"/>); or a *transfer summary*
/// recorded for a finished file-mirroring request
/// (<see cref="FilesTransferSummary"/>).
/// </summary>
/// <remarks>
/// Variants carry only bounded values (enums, buckets and flags),
/// never paths, file names or host identifiers.
/// </remarks>
public abstract partial record AnalyticsEvent
{
#if false // declared in AnalyticsEvent.Encoding.cs
    /// <summary>
    /// The user flipped the Low-latency toggle. <c>IsOn</c> is the
    /// new value.
    /// </summary>
    public sealed record LowLatencyChanged(bool IsOn) : AnalyticsEvent;
#endif

    /// <summary>
    /// The user flipped the Keeps motion smooth toggle. <c>IsOn</c>
    /// is the new value.
    /// </summary>
    public sealed record KeepsMotionSmoothChanged(bool IsOn) : AnalyticsEvent;

    /// <summary>
    /// The user confirmed a scoped settings reset. Only the
    /// <see cref="SettingsResetScope"/> is recorded.
    /// </summary>
    public sealed record SettingsReset(SettingsResetScope Scope) : AnalyticsEvent;

    /// <summary>
    /// A Files switch was flipped. <c>IsOn</c> is the new value.
    /// </summary>
    public sealed record FilesSwitched(bool IsOn) : AnalyticsEvent;

    /// <summary>
    /// The app asked the user for file access. Only the
    /// <see cref="FilesAskTrigger"/> is recorded — the folder
    /// involved never ships.
    /// </summary>
    public sealed record FilesAccessAsked(FilesAskTrigger Trigger) : AnalyticsEvent;

    /// <summary>
    /// Summary of a finished file-mirroring request: the
    /// <see cref="FrameCountBucket"/> of downloads, uploads and
    /// failures, the <see cref="LinkKind"/> of the negotiated link,
    /// and the <see cref="ShareBucket"/> the yielded share lands in.
    /// </summary>
    public sealed record FilesTransferSummary(
        FrameCountBucket Downloads,
        FrameCountBucket Uploads,
        FrameCountBucket Failures,
        LinkKind Link,
        ShareBucket YieldedShare) : AnalyticsEvent;

    /// <summary>
    /// The user cancelled a transfer. Carries the direction
    /// (<see cref="FileTransferDirection"/>) and whether it was a
    /// folder; the actual paths / file names never ship.
    /// </summary>
    public sealed record FilesTransferCancelled(FileTransferDirection Direction, bool IsFolder)
        : AnalyticsEvent;

#if false // declared in AnalyticsEvent.Capture.cs
    /// <summary>
    /// The user toggled the per-row Prioritize affordance.
    /// <c>On</c> is the new state.
    /// </summary>
    public sealed record FilesTransferPrioritized(
        FileTransferDirection Direction,
        bool IsFolder,
        bool On)
        : AnalyticsEvent;
#endif
}
