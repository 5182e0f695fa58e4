/*
 * Defines the capture, annotation, recording, file-transfer and screenshot-setting events as
 * sealed records nested in AnalyticsEvent, each holding a few small values.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent
{
    public sealed record CaptureTaken(CaptureMode Mode, bool OnDisplay) : AnalyticsEvent;
    public sealed record AnnotationUsed(AnnotationTool Tool) : AnalyticsEvent;
    /// <summary>
    /// Seconds is a plain int, and the record sets no range on it.
    /// </summary>
    public sealed record TimedCaptureTaken(int Seconds) : AnalyticsEvent;
    public sealed record CaptureActionUsed(CaptureActionKind Action) : AnalyticsEvent;
    public sealed record TextRecognized(bool Found) : AnalyticsEvent;
    /// <summary>
    /// Length is carried as a SessionLengthBucket value rather than a raw duration.
    /// </summary>
    public sealed record RecordingFinished(
        RecordingFormat Format, SessionLengthBucket Length, RecordingAudio Audio,
        RecordingSource Source, bool Paused) : AnalyticsEvent;
    public sealed partial record FilesTransferPrioritized(
        FileTransferDirection Direction, bool IsFolder, bool On) : AnalyticsEvent;
    public sealed record ScreenshotSwitched(ScreenshotSwitch Switch, bool IsOn) : AnalyticsEvent;
    public sealed partial record AfterCaptureChanged(AfterCapture Choice) : AnalyticsEvent;
}
