/*
 * Connects the screenshot feature to capture, markup and screen recording. It builds a
 * CaptureCoordinator whose markup sessions come from Markup and routes its record requests to a
 * RecordingFlow. While a recording runs, it keeps the recorded screen's bounds, scale and area so
 * recording notices can be drawn over that area. Stop requests from the feature are posted to the
 * dispatcher queue of the constructing thread. Dispose removes the event subscriptions and
 * disposes the coordinator and cursors.
 */
using Microsoft.UI.Dispatching;
using ObdaRix.Application;
using ObdaRix.Domain;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ObdaRix.Presentation;

internal sealed class ScreenshotStudio : IDisposable
{
    private readonly ScreenshotFeature feature;
    private readonly Action<AnalyticsScreen> appeared;
    private readonly ObdaRix.Text.MarkupText markupText;
    private readonly ToolCursors cursors;
    private readonly RecordingFlow recorder;
    /// <summary>
    /// Captured from the constructing thread; OnStopRequested posts to this queue.
    /// </summary>
    private readonly DispatcherQueue ui = DispatcherQueue.GetForCurrentThread();
    /// <summary>
    /// Set when a recording begins and cleared in Finished; Notify shows notices only while it is
    /// set.
    /// </summary>
    private (DesktopRect Bounds, double Scale, ScreenRect Area)? recorded;

    public ScreenshotStudio(
        ScreenshotFeature feature,
        ScreenRecordings recordings,
        Words words,
        Action<AnalyticsScreen> appeared)
    {
        this.feature = feature;
        this.appeared = appeared;
        markupText = new ObdaRix.Text.MarkupText(words.Catalog);
        cursors = new ToolCursors(feature.Cursors);
        Captures = new CaptureCoordinator(feature, words.Screenshots, appeared,
            () => recordings.IsRecording) { MarkupFor = Markup };
        recorder = new RecordingFlow(recordings, words, feature, Notify);
        Captures.RecordRequested += Record;
        feature.StopRecordingRequested += OnStopRequested;
    }

    public CaptureCoordinator Captures { get; }

    public IRunningRecording Recorder => recorder;

    public Task FinishAsync() => recorder.FinishAsync();

    public void Dispose()
    {
        feature.StopRecordingRequested -= OnStopRequested;
        Captures.RecordRequested -= Record;
        Captures.Dispose();
        cursors.Dispose();
    }

    private ICaptureMarkup Markup(CaptureSession capture)
    {
        var screen = capture.Screen;
        // The canvas gets its initial crop in canvas coordinates, converted from the capture's
        // crop and covered area.
        var canvas = new MarkupCanvas(markupText, screen.Picture, screen.Scale, CaptureMarkup.ToCanvas(capture.Crop, capture.Covered),
            feature.MarkupStyle, feature.ShapeTool, cursors);
        var markup = new CaptureMarkup(canvas, capture.Covered);
        // Marks kept from an earlier markup session of the same capture are put back.
        if (capture.KeptMarks is { } kept) markup.Restore(kept);
        // Only tools whose name matches an AnnotationTool member are reported to the feature;
        // others are ignored.
        canvas.FirstUse += tool =>
        { if (Enum.TryParse<AnnotationTool>(tool.ToString(), out var kind)) feature.Annotated(kind); };
        canvas.StyleChanged += feature.RememberMarkup;
        canvas.CropChanged += crop => Captures.MarkupMovedCrop(markup, markup.FromCanvas(crop));
        canvas.RecordRequested += request => Captures.RecordOpenCapture(
            request == MarkupRecordRequest.Gif ? RecordingFormat.Gif : RecordingFormat.Video);
        return markup;
    }

    private void Record(RecordingPick pick)
    {
        // An open recording card is closed first, and the same pick is retried from the close
        // callback.
        if (recorder.IsOpen)
        {
            recorder.CloseCard(() => Record(pick));
            return;
        }
        // A format chosen with the pick overrides the saved format; the other saved options stay.
        var options = pick.Format is { } format ? feature.RecordingOptions with { Format = format } : feature.RecordingOptions;
        var screen = pick.Screen;
        var area = pick.Area;
        var bounds = screen.Screen.Bounds;
        var scale = screen.Scale;
        // A picked window supplies its own frame; otherwise the area is converted to screen
        // pixels.
        var frame = pick.Window?.Frame ?? screen.Pixels(area);
        // An area equal to the whole screen size counts as a screen recording; any smaller area is
        // an area recording.
        var source = pick.Window is not null ? RecordingSource.Window
            : area == new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height) ? RecordingSource.Screen
            : RecordingSource.Area;
        recorded = (bounds, scale, area);
        feature.RecordingStarted();
        recorder.Begin(
            new RecordingTarget(pick.Monitors.First(each => each.Bounds == bounds), pick.Monitors, frame, pick.Window?.Handle, source),
            options, feature.Used, feature.RecordingEnded, Finished);
        appeared(AnalyticsScreen.Recording);
    }

    private void Finished(RecordingSummary? summary)
    {
        recorded = null;
        // A null summary means the recording ended without a result, so only the end is reported.
        if (summary is null) { feature.RecordingEnded(); return; }
        feature.RememberRecording(summary.Options);
        feature.RecordingFinished(summary);
    }

    private void Notify(RecordingNotice notice)
    {
        if (recorded is (var bounds, var scale, var area))
            Captures.ShowRecordingNotice(bounds, scale, area, notice);
    }

    private void OnStopRequested() => ui.TryEnqueue(recorder.Stop);
}
