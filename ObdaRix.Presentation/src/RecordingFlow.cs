/*
 * Drives one screen recording through its windows and callbacks. Begin opens a setup bar, and
 * StartAsync hides it, shows the controls and edge frames, then starts capture. A 250 ms
 * dispatcher timer refreshes the clock and stops at the format's limit. StopAsync then either
 * opens a card or exports at once, depending on AfterCapture. All per-recording state lives in the
 * one Run held in run; the save, copy, close and finish actions end in Done, which clears run,
 * reports the action and notice, and calls onClose with a summary.
 */
using System.Diagnostics;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using Windows.Graphics;

namespace ObdaRix.Presentation;

/// <summary>One screen recording, from chooser to saved file.</summary>
public sealed class RecordingFlow : IRunningRecording
{
    /// <summary>
    /// Elapsed time is always read from Run.Started, so this interval only sets how often the
    /// controls refresh and how soon the length limit is noticed.
    /// </summary>
    private static readonly TimeSpan Tick = TimeSpan.FromMilliseconds(250);
    private readonly ScreenRecordings recordings;
    private readonly RecordingText text;
    private readonly RecordingControlsText controlsText;
    private readonly Action<RecordingNotice> notify;
    private readonly ScreenshotFeature feature;
    private readonly DispatcherQueue queue;
    private readonly DispatcherQueueTimer clock;
    /// <summary>
    /// The recording in progress, or null. Done clears it before closing windows, so a Closed call
    /// from a closing card finds no match and cannot end the run twice.
    /// </summary>
    private Run? run;
    /// <summary>
    /// Continuation from CloseCard, which Done runs once after onClose. A failed export and
    /// FinishAsync clear it.
    /// </summary>
    private Action? afterCard;
    /// <summary>
    /// Last whole second for which StateChanged was raised. StartAsync resets it to null so the
    /// first tick raises it.
    /// </summary>
    private TimeSpan? lastShown;

    public RecordingFlow(ScreenRecordings recordings, Words words, ScreenshotFeature feature, Action<RecordingNotice> notify)
    {
        this.recordings = recordings;
        this.feature = feature;
        this.notify = notify;
        text = new RecordingText(words.Catalog);
        controlsText = new RecordingControlsText(words.Catalog);
        // The queue and timer belong to the constructing thread. Ticks and the enqueued handlers
        // below run there, not where the service raises its events.
        queue = DispatcherQueue.GetForCurrentThread();
        clock = queue.CreateTimer();
        clock.Interval = Tick;
        clock.Tick += (_, _) => ShowClock();
        // Stop only acts on a started run that isn't already stopping, so an end reported by the
        // system while stopping does nothing more.
        recordings.EndedBySystem += () => queue.TryEnqueue(Stop);
        // Microphone changes reach only the setup bar, and only while it exists.
        recordings.MicrophonesChanged += () => queue.TryEnqueue(() =>
            run?.Bar?.ShowMicrophones(recordings.Microphones()));
    }

    public event Action? StateChanged;

    /// <summary>Gone once the card has its file and the summary is gone.</summary>
    public bool IsOpen => run is not null;

    /// <summary>null when there is no clip to pause, save or trim.</summary>
    public RecordingState? State
    {
        get
        {
            // run is read once so the checks and the result use the same Run. This is null during
            // setup and from the moment stopping begins.
            var current = run;
            var started = current?.Started;
            if (current is null || started is null || current.Stopping) return null;
            var shown = RecordingClock.Shown(current.Options.Format, started.Elapsed);
            return new RecordingState(shown, recordings.IsPaused);
        }
    }

    /// <summary>What to capture and how, before the clip exists.</summary>
    public void Begin(RecordingTarget target, RecordingOptions options, Action<CaptureActionKind> onAction,
        Action onEnded, Action<RecordingSummary?> onClose)
    {
        // A second Begin while any run is open, even one showing its card, is ignored.
        if (run is { })
            return;
        var current = new Run(target, options, feature, onAction, onEnded, onClose);
        // run is set before the bar exists, so Cancel and the start callback find this run.
        run = current;

        // The bar is declared first so the refit lambda can capture it; that lambda runs only
        // after assignment, hence bar!. StartAsync is not awaited; its failure shows on the bar.
        RecordingSetupBar? bar = null;
        bar = new RecordingSetupBar(text, controlsText, options, recordings.Microphones(),
            recordings.MicrophoneAllowed, Cancel, () => _ = StartAsync(current),
            () => RecordingChrome.Refit(bar!, current.Beside));
        current.Bar = bar;
        RecordingChrome.ShowFitted(bar, current.Beside, activate: true, feature.MakeFrameless);
    }

    public void Stop()
    {
        var current = run;
        // StopAsync sets Stopping before its first await, so repeated Stop calls from the button,
        // the length limit and the system start it only once.
        if (current is { Stopping: false, Started: not null })
            _ = StopAsync(current);
    }

    /// <summary>Leaving the recording behind for another screen.</summary>
    public void CloseCard(Action next)
    {
        var current = run;
        // Without a result there is no card to leave, and next is dropped.
        if (current is null || current.Result is null)
            return;
        afterCard = next;
        current.Card?.GiveWay();
    }

    public void TogglePause()
    {
        var current = run;
        var started = current?.Started;
        // The stopwatch pauses with the recording, so elapsed time counts only recorded time.
        // WasPaused is never reset and ends up in the summary.
        if (current is null || current.Stopping || started is null)
            return;
        if (recordings.IsPaused)
        {
            recordings.Resume();
            started.Start();
        }
        else
        {
            recordings.Pause();
            started.Stop();
            current.WasPaused = true;
        }

        // The controls update at once rather than on the next tick.
        current.Controls?.Show(RecordingClock.Shown(current.Options.Format, started.Elapsed), recordings.IsPaused);
        StateChanged?.Invoke();
    }

    public async Task FinishAsync()
    {
        var current = run;
        if (current is null)
            return;
        // run is cleared first so Stop, ticks and Closed during the await do nothing. This path
        // never calls onClose.
        run = null;
        afterCard = null;
        clock.Stop();
        current.CloseWindows();
        var result = current.Result;
        // A kept result is discarded. A capture still running is handed to FinishOnQuitAsync with
        // the save folder and a fresh file name.
        if (result is { })
            recordings.Discard(result);
        else if (recordings.IsRecording)
            await recordings.FinishOnQuitAsync(current.Options.SaveFolder, text.FileName(DateTime.Now));
    }

    internal Task SaveAsync(ClipRange range) =>
        ExportAsync(async current =>
        {
            var saved = await recordings.SaveAsync(current.Result!, range, current.Options.SaveFolder,
                text.FileName(DateTime.Now));
            // Done is reached only after the save succeeds; the notice carries the file and
            // whether saving fell back.
            Done(current, CaptureActionKind.SaveRecording, new RecordingNotice(saved.File, false, saved.FellBack));
        });

    internal Task SaveGifAsync(ClipRange range, IProgress<double>? progress) =>
        ExportAsync(async current =>
        {
            var saved = await recordings.SaveGifAsync(current.Result!, range, current.Options.SaveFolder,
                text.FileName(DateTime.Now), progress, CancellationToken.None);
            Done(current, CaptureActionKind.SaveGif, new RecordingNotice(saved.File, false, saved.FellBack));
        });

    /// <summary>
    /// Puts the file on the clipboard. The file stays where it was made.
    /// </summary>
    internal Task CopyAsync(Task<string> making) =>
        ExportAsync(async current =>
        {
            // making is awaited inside the export, so its failure also clears afterCard. The
            // notice is marked as a copy.
            var file = await making;
            var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
            var item = await Windows.Storage.StorageFile.GetFileFromPathAsync(file);
            package.SetStorageItems([item]);
            Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
            Done(current, CaptureActionKind.CopyRecording, new RecordingNotice(file, true, false));
        });

    internal Task<string> FileAsync(ClipRange range, CancellationToken cancellation)
    {
        // Finished throws InvalidOperationException when no result exists. DeleteFile removes
        // copies made here.
        var current = Finished();
        return recordings.CopyAsync(current.Result!, range, current.Options.Format,
            text.FileName(DateTime.Now), cancellation);
    }

    internal void DeleteFile(string file) => recordings.DeleteCopy(file);

    /// <summary>
    /// Sharing reports its action but leaves the run and card open.
    /// </summary>
    internal void Shared() => Finished().OnAction(CaptureActionKind.ShareRecording);

    internal void Finish(CaptureActionKind action) => Done(Finished(), action, null);

    internal void Closed(RecordingCard card)
    {
        var current = run;
        // Only the run's current card counts; CloseWindows clears Card before closing it, so that
        // close is ignored.
        if (current is { } && ReferenceEquals(current.Card, card))
        {
            current.Card = null;
            Done(current, CaptureActionKind.CloseRecordingCard, null);
        }
    }

    private Run Finished()
    {
        var current = run;
        // Holds from StopAsync until Done, FinishAsync or Cancel clears run.
        return current is { Result: not null } ? current : throw new InvalidOperationException("No recording has ended.");
    }

    private async Task ExportAsync(Func<Run, Task> export)
    {
        // A failed export keeps the card open, so nothing waits on it closing.
        try
        {
            // Finished runs inside the try, so a missing result also clears afterCard before
            // rethrowing.
            await export(Finished());
        }
        catch
        {
            afterCard = null;
            throw;
        }
    }

    private void Cancel()
    {
        var current = run;
        // Cancelling is allowed only in setup: the bar still exists and nothing is being captured.
        // onClose gets null because there is no summary.
        if (current?.Bar is null || recordings.IsRecording)
            return;
        run = null;
        current.CloseWindows();
        current.OnClose(null);
    }

    private async Task StartAsync(Run current)
    {
        var bar = current.Bar!;
        // The bar's choices are copied into Options before starting, so the clock, card and
        // exports use the chosen format.
        current.Options = current.Options with
        {
            Microphone = bar.Microphone,
            ComputerSound = bar.ComputerSound,
            Format = bar.Format,
            MicrophoneId = bar.MicrophoneId
        };

        // The setup bar mustn't be on the screen it is about to record.
        bar.AppWindow.Hide();
        // Chrome is shown before capture starts. On failure it is removed and the bar returns with
        // the problem, leaving the run in setup to retry or cancel.
        current.ShowRecordingChrome(controlsText, TogglePause, Stop);
        var started = await recordings.StartAsync(current.Target.Area, current.Options, current.Target.Window);
        if (!started)
        {
            current.CloseRecordingChrome();
            bar.AppWindow.Show(activateWindow: true);
            bar.ShowProblem(text.Failed);
            return;
        }

        // Dropping the bar makes later Cancel calls do nothing. The stopwatch starts only after
        // capture has started.
        current.Bar = null;
        bar.Close();
        current.Started = Stopwatch.StartNew();
        lastShown = null;
        clock.Start();
        StateChanged?.Invoke();
    }

    private void ShowClock()
    {
        var current = run;
        var started = current?.Started;
        // The State check skips ticks during setup and while stopping.
        if (current is null || started is null || State is not { } state)
            return;
        current.Controls?.Show(state.Shown, state.IsPaused);
        // At the format's limit the recording stops, and this tick raises no StateChanged.
        if (RecordingClock.IsFull(current.Options.Format, started.Elapsed))
        {
            Stop();
            return;
        }

        // Shown of 12.7 s floors to 12 s; StateChanged fires again only when this reaches 13 s,
        // about once per second rather than every tick.
        var second = TimeSpan.FromSeconds(Math.Floor(state.Shown.TotalSeconds));
        if (second != lastShown)
        {
            lastShown = second;
            StateChanged?.Invoke();
        }
    }

    private async Task StopAsync(Run current)
    {
        // Stopping is set and the clock stopped before awaiting, so State turns null and Stop and
        // TogglePause ignore the run.
        current.Stopping = true;
        clock.Stop();
        current.CloseRecordingChrome();
        StateChanged?.Invoke();
        var result = await recordings.StopAsync();
        current.Result = result;
        current.OnEnded();
        // A failed capture, or the editor choice, opens the card instead of exporting.
        if (result.Failure is not null || current.Options.AfterCapture == AfterCapture.OpenEditor)
        {
            ShowCard(current, result.Failure is null ? null : text.Failed);
            return;
        }

        var whole = ClipRange.Whole(result.Duration);
        try
        {
            // With CopyAndClose a copy goes to the clipboard; otherwise the whole clip is saved as
            // GIF or in its own format. Success ends the run through Done.
            await (current.Options.AfterCapture == AfterCapture.CopyAndClose
                ? CopyAsync(FileAsync(whole, CancellationToken.None))
                : current.Options.Format == RecordingFormat.Gif
                    ? SaveGifAsync(whole, null)
                    : SaveAsync(whole));
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException
            or UnauthorizedAccessException || Pictures.IsClipboardFailure(ex))
        {
            // The listed failures keep the run open with a card showing the save problem. Other
            // exceptions escape into the task Stop discards.
            ShowCard(current, text.SaveFailed);
        }
    }

    private void ShowCard(Run current, string? problem)
    {
        var area = current.Target.Area;
        // The card is told the output size that RecordingPlan gives for the recorded area's pixel
        // size.
        var outputSize = RecordingPlan.For(new PixelSize(area.Width, area.Height)).Output;
        current.Card = new RecordingCard(text, this, current.Result!, current.Options.Format, outputSize, problem);
        RecordingChrome.ShowFitted(current.Card, current.Over, activate: true, feature.MakeFrameless);
    }

    private void Done(Run current, CaptureActionKind action, RecordingNotice? notice)
    {
        // Calls for a run that has already ended, or a second Done for the same run, do nothing.
        if (!ReferenceEquals(run, current))
            return;
        run = null;
        current.CloseWindows();
        // The result is discarded only after exports have finished with it.
        recordings.Discard(current.Result!);
        current.OnAction(action);
        if (notice is not null)
            notify(notice);
        var options = current.Options;
        var summary = new RecordingSummary(options.Format, current.Result!.Duration, options.Audio,
            current.Target.Source, current.WasPaused, options);
        // The continuation is taken before onClose and run after it, so it runs at most once.
        // CloseCard called from onClose finds no run and sets none.
        var continuation = afterCard;
        afterCard = null;
        current.OnClose(summary);
        continuation?.Invoke();
    }

    /// <summary>Everything one recording owns while it is in progress.</summary>
    private sealed class Run(RecordingTarget target, RecordingOptions options, ScreenshotFeature feature,
        Action<CaptureActionKind> onAction, Action onEnded, Action<RecordingSummary?> onClose)
    {
        /// <summary>
        /// Frame windows around the recorded area, made only when no single window is the target.
        /// </summary>
        private readonly List<RecordingEdge> edges = [];

        public RecordingTarget Target { get; } = target;
        /// <summary>
        /// Settable because StartAsync replaces it with the bar's choices.
        /// </summary>
        public RecordingOptions Options { get; set; } = options;
        public Action<CaptureActionKind> OnAction { get; } = onAction;
        public Action OnEnded { get; } = onEnded;
        public Action<RecordingSummary?> OnClose { get; } = onClose;
        public RecordingSetupBar? Bar { get; set; }
        public RecordingControls? Controls { get; private set; }
        /// <summary>
        /// Null until capture has started; it is stopped while paused.
        /// </summary>
        public Stopwatch? Started { get; set; }
        public bool Stopping { get; set; }
        public bool WasPaused { get; set; }
        public RecordingResult? Result { get; set; }
        public RecordingCard? Card { get; set; }

        /// <summary>Beside the recorded area, on its monitor.</summary>
        public RectInt32 Beside(SizeInt32 size) =>
            RecordingChrome.Beside(Target.Area, Target.Monitor, size);

        /// <summary>The recorded monitor again, for a card sized afterwards.</summary>
        public RectInt32 Over(SizeInt32 size)
        {
            // The display holding the recorded area supplies the work area. If none is found, the
            // primary work area serves as both the area and the bounds.
            var rect = Target.Area;
            var display = DisplayArea.GetFromRect(new RectInt32(rect.X, rect.Y, rect.Width, rect.Height),
                DisplayAreaFallback.None);
            if (display is not null)
            {
                var work = display.WorkArea;
                return RecordingChrome.Over(rect, new DesktopRect(work.X, work.Y, work.Width, work.Height), size);
            }

            var primary = DisplayArea.Primary.WorkArea;
            var bounds = new DesktopRect(primary.X, primary.Y, primary.Width, primary.Height);
            return RecordingChrome.Over(bounds, bounds, size);
        }

        public void ShowRecordingChrome(RecordingControlsText text, Action togglePause, Action stop)
        {
            // A window target gets no edge frames.
            if (Target.Window is null)
                ShowEdges(text.StopRecording);

            var controls = new RecordingControls(text, togglePause, stop, KeepOutOfRecording);
            var handle = WindowSetup.Handle(controls);
            feature.KeepOutOfStills(handle);
            feature.KeepInactive(handle);
            // Controls is set before ShowFitted because PlaceControls reads its scale.
            // KeepOutOfRecording runs again after placing and whenever the controls move.
            Controls = controls;
            RecordingChrome.ShowFitted(controls, PlaceControls, activate: false, feature.MakeFrameless);
            KeepOutOfRecording();
        }

        public void CloseRecordingChrome()
        {
            foreach (var edge in edges)
                edge.Close();
            edges.Clear();
            // Controls is cleared before closing, so a KeepOutOfRecording call during the close
            // finds nothing. A second call does nothing.
            var controls = Controls;
            Controls = null;
            controls?.Close();
        }

        public void CloseWindows()
        {
            CloseRecordingChrome();
            var bar = Bar;
            var card = Card;
            // Both are cleared before closing, so the card's Closed call cannot match this run
            // again.
            Bar = null;
            Card = null;
            bar?.Close();
            card?.Close();
        }

        private void ShowEdges(string title) => edges.AddRange(RecordingEdge.Around(title, Target.Area,
            Target.Monitor, feature));

        /// <summary>
        /// Turns the measured size into logical units before placing the controls.
        /// </summary>
        private RectInt32 PlaceControls(SizeInt32 size)
        {
            // With no XamlRoot the scale falls back to 1. A measured 300 by 60 at scale 1.5
            // becomes 200 by 40 logical.
            var scale = Controls?.Content is FrameworkElement content
                ? content.XamlRoot?.RasterizationScale ?? 1d
                : 1d;
            var logical = new ScreenSize(size.Width / scale, size.Height / scale);
            var rect = RecordingControlsPlacement.Place(Target.Area, logical, Target.Monitors);
            return new RectInt32(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Asked afresh whenever the controls move: they are kept out of the
        /// capture only while they overlap the recorded area of a screen
        /// recording.
        /// </summary>
        private void KeepOutOfRecording()
        {
            var controls = Controls;
            if (controls is null)
                return;

            var position = controls.AppWindow.Position;
            var size = controls.AppWindow.Size;
            var area = Target.Area;
            // The overlap test treats right and bottom edges as outside. With an area spanning X 0
            // to 1920, controls at X 1920 do not overlap and are left in the capture.
            var inPicture = position.X < area.Right && area.X < position.X + size.Width
                && position.Y < area.Bottom && area.Y < position.Y + size.Height;
            feature.ExcludeFromCaptures(WindowSetup.Handle(controls), excluded: Target.Window is null && inPicture);
        }
    }
}
