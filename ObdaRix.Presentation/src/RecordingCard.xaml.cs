/*
 * Shows one finished take in its own window, where the user plays it, trims it on a timeline and
 * then saves, copies, shares, drags or discards it through the RecordingFlow. A trimmed copy for
 * the current range is made on demand by flow.FileAsync and kept, so copy, share, drag and GIF
 * sizing reuse one file until the range changes. A copy that has been handed out is neither
 * cancelled nor deleted. For GIF the shown size comes from making that file after a short pause in
 * trimming; other formats scale an estimate read once from the MP4 sample table.
 */
using System;
using System.Linq;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Media.Core;
using Windows.Media.Playback;
using Windows.Storage.Streams;

namespace ObdaRix.Presentation;

public sealed partial class RecordingCard : Window
{
    private const double PictureWidth = 480;
    private const double PictureMaxHeight = 320;

    public RecordingText Text { get; }
    private readonly RecordingFlow flow;
    private readonly RecordingResult result;
    private readonly MediaPlayer player = new() { AutoPlay = false };
    private ClipRange Range => Timeline.Range;
    private readonly RecordingFormat format;
    private readonly BusyAction closeAction;
    /// <summary>
    /// The range keptFile was made for; a different trim makes KeptFileAsync start over.
    /// </summary>
    private ClipRange keptRange;
    private Task<string>? keptFile;
    private CancellationTokenSource? keptMaking;
    /// <summary>
    /// True once keptFile has been handed to copy, share or drag; StopKeptFile then no longer
    /// cancels it and KeptFileAsync no longer deletes it as stale.
    /// </summary>
    private bool isKeptFileGiven;
    /// <summary>
    /// Debounces GIF measuring: each trim change restarts it, so MeasureGifAsync runs only once the
    /// handles rest for GifSizeDelay.
    /// </summary>
    private readonly DispatcherQueueTimer gifSizeDelay;
    /// <summary>
    /// Null until ReadSampleTablesAsync succeeds; until then the size cell keeps the whole take's
    /// size.
    /// </summary>
    private RecordingSizeEstimate? estimate;
    /// <summary>
    /// Set only while the close question is showing, so GiveWay can dismiss it.
    /// </summary>
    private ContentDialog? deleteQuestion;
    private bool isClosed;
    private static readonly TimeSpan GifSizeDelay = TimeSpan.FromSeconds(0.4);
    private static readonly TimeSpan MinimumClip = TimeSpan.FromSeconds(0.1);

    /// <summary>
    /// Reuses the current task only when it has not faulted, its making was not cancelled and it
    /// was made for the present range. Otherwise it cancels the old making unless it was handed
    /// out, schedules deletion of an unhanded stale file once it lands, and starts a new one.
    /// </summary>
    private Task<string> KeptFileAsync()
    {
        var existing = keptFile;
        if (existing is { IsFaulted: false } && keptMaking is { IsCancellationRequested: false }
            && keptRange == Range)
        {
            return existing;
        }

        // Must run before keptMaking is replaced, since it cancels the old source.
        StopKeptFile();
        if (keptFile is { } stale && !isKeptFileGiven)
        {
            // Made for an old trim and now unwanted.
            _ = DeleteWhenMadeAsync(stale);
        }
        keptMaking?.Dispose();
        keptMaking = new CancellationTokenSource();
        keptRange = Range;
        keptFile = flow.FileAsync(Range, keptMaking.Token);
        // The new file is not handed out yet, so the next trim change may cancel and delete it.
        isKeptFileGiven = false;
        return keptFile;
    }

    /// <summary>
    /// Marks the file as handed out before it is made, so a later trim change neither cancels the
    /// making nor deletes the file the receiver awaits.
    /// </summary>
    private Task<string> GiveKeptFileAsync()
    {
        var file = KeptFileAsync();
        isKeptFileGiven = true;
        return file;
    }

    private void StopKeptFile()
    {
        if (!isKeptFileGiven) { keptMaking?.Cancel(); }
    }

    private async Task DeleteWhenMadeAsync(Task<string> making)
    {
        // Awaits the making first, so a file that lands late is still deleted, while one that
        // never lands ends in the catch.
        try { flow.DeleteFile(await making); }
        catch (Exception e) when (
            e is OperationCanceledException
                or System.IO.IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            // Cancelled or never landed: nothing to free.
        }
    }

    private void BeginMeasuring()
    {
        // A GIF's size is only known by making the GIF, so the spinner shows until MeasureGifAsync
        // ends; other formats read the sample table once and scale it per range.
        if (format == RecordingFormat.Gif)
        {
            ShowMeasuring(true);
            _ = MeasureGifAsync();
        }
        else { _ = ReadSampleTablesAsync(); }
    }

    private void MeasureRange()
    {
        if (format == RecordingFormat.Gif)
        {
            // The running GIF is for the old range and is cancelled at once. Example: moving a
            // handle every 0.1 s makes nothing until 0.4 s after the last move.
            StopKeptFile();
            ShowMeasuring(true);
            gifSizeDelay.Stop();
            gifSizeDelay.Start();
            return;
        }
        // Without an estimate the cell keeps its current text.
        if (estimate is { } measured) { SizeText.Text = Text.Size(measured.Of(Range)); }
    }

    private async Task ReadSampleTablesAsync()
    {
        var file = result.File;
        RecordingSizeEstimate measured;
        try
        {
            var table = await Task.Run(() =>
            {
                // Sharing read, write and delete lets the open succeed while other handles, such
                // as the player's, hold the file.
                using var stream = new System.IO.FileStream(
                    file, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                    System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete);
                return Mp4SampleTable.Read(stream);
            });
            measured = new RecordingSizeEstimate(table, result.Duration);
        }
        catch (Exception e) when (
            e is System.IO.IOException or FormatException or UnauthorizedAccessException)
        {
            // No sizes for this take - the size cell keeps the whole take's size.
            return;
        }
        estimate = measured;
        // The estimate is stored even after close, but the cell is only written while the card is
        // open.
        if (!isClosed) { SizeText.Text = Text.Size(measured.Of(Range)); }
    }

    private async Task MeasureGifAsync()
    {
        // Captured before the await: if the trim moved while the file was made, this result is
        // dropped.
        var measured = Range;
        ByteCount? bytes;
        try
        {
            var path = await KeptFileAsync();
            bytes = new ByteCount(new System.IO.FileInfo(path).Length);
        }
        catch (OperationCanceledException)
        {
            // A newer range took its place.
            return;
        }
        catch (Exception e) when (
            e is System.IO.IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            // A failed make leaves the cell empty rather than showing an old figure.
            bytes = null;
        }
        // Example: measuring 0-5 s while the user drags to 0-8 s finishes for 0-5 s and is
        // discarded; the spinner stays until the 0-8 s measurement ends.
        if (isClosed || measured != Range) { return; }
        SizeText.Text = bytes is { } weight ? Text.Size(weight) : "";
        ShowMeasuring(false);
    }

    private void ShowMeasuring(bool isMeasuring)
    {
        // The indicator says the figure is on its way; the figure says what it still costs.
        SizeProgress.IsActive = isMeasuring;
        SizeText.Visibility = isMeasuring ? Visibility.Collapsed : Visibility.Visible;
    }

    internal RecordingCard(RecordingText text, RecordingFlow flow, RecordingResult result,
        RecordingFormat format, PixelSize video, string? problem)
    {
        Text = text;
        this.flow = flow;
        this.result = result;
        this.format = format;
        // For a GIF take the main save makes the GIF; other formats save the trim after the player
        // lets go of the file.
        SaveAction = format == RecordingFormat.Gif
            ? new BusyAction(SaveGifAsync, text.SaveFailed)
            : new BusyAction(() => WithPlayerReleased(() => flow.SaveAsync(Range)), text.SaveFailed);
        SaveGifAction = new BusyAction(SaveGifAsync, text.SaveFailed);
        // Copy takes the kept file as handed out, so a later trim does not remove it.
        CopyAction = new BusyAction(() => flow.CopyAsync(GiveKeptFileAsync()), text.SaveFailed);
        // Close and Escape run this same action, so they show the same question
        // whichever comes first.
        closeAction = new BusyAction(() => { flow.Finish(CaptureActionKind.Cancel); return Task.CompletedTask; }, "",
            ConfirmCloseAsync);
        InitializeComponent();
        WindowSetup.ReleaseBindingsOnClose(this, Bindings);
        WindowSetup.Floating(this, false);
        Title = text.Save;
        SystemBackdrop = new DesktopAcrylicBackdrop();
        Picture.Width = PictureWidth;
        // The picture keeps the video's shape.
        Picture.Height = Math.Min(PictureMaxHeight, PictureWidth * video.Height / Math.Max(1, video.Width));
        player.Source = MediaSource.CreateFromUri(new Uri(result.File));
        Player.SetMediaPlayer(player);
        Timeline.Prepare(text, result.Duration, MinimumClip);
        Timeline.RangeChanged += OnRangeChanged;
        Timeline.Seeked += Seek;
        // A dispatcher queue timer ticks on the window's thread, so MeasureGifAsync can touch
        // controls.
        gifSizeDelay = DispatcherQueue.CreateTimer();
        gifSizeDelay.Interval = GifSizeDelay;
        gifSizeDelay.IsRepeating = false;
        gifSizeDelay.Tick += (_, _) => _ = MeasureGifAsync();
        SizeText.Text = text.Size(result.Size);
        // A GIF take's main save already makes a GIF, so the separate GIF button is hidden.
        SaveGifHolder.Visibility = format == RecordingFormat.Gif ? Visibility.Collapsed : Visibility.Visible;
        if (problem is not null) { Failure.Title = problem; Failure.IsOpen = true; }
        TypedEventHandler<MediaPlaybackSession, object> moved =
            (session, _) => DispatcherQueue.TryEnqueue(FollowPlayer);
        player.PlaybackSession.PositionChanged += moved;
        WindowSetup.WhenClosed(this, () =>
        {
            // Set first, so awaits that finish later and queued position updates leave the closing
            // window alone.
            isClosed = true;
            gifSizeDelay.Stop();
            StopKeptFile();
            flow.Closed(this);
            player.PlaybackSession.PositionChanged -= moved;
            Player.SetMediaPlayer(null);
            player.Dispose();
        });
        // Both run after the handlers and timer exist, since measuring may start at once.
        AllowGif();
        BeginMeasuring();
    }

    public BusyAction SaveAction { get; }

    public BusyAction SaveGifAction { get; }

    public BusyAction CopyAction { get; }

    /// <summary>
    /// Closes any open delete question and saves the take, unless a save or copy is
    /// already under way.
    /// </summary>
    internal void GiveWay()
    {
        deleteQuestion?.Hide();
        // Checking all three keeps a save from starting on top of one already running.
        if (!SaveAction.IsBusy && !SaveGifAction.IsBusy && !CopyAction.IsBusy) { SaveAction.RunAsync(); }
    }

    private async Task SaveGifAsync()
    {
        GifProgress.Value = 0;
        GifProgress.Visibility = Visibility.Visible;
        try
        {
            // Progress<T> raises its reports on the context that created it, here the window's, so
            // the bar is set directly.
            await flow.SaveGifAsync(Range, new Progress<double>(done => GifProgress.Value = done));
        }
        finally { GifProgress.Visibility = Visibility.Collapsed; }
    }


    private async Task WithPlayerReleased(Func<Task> save)
    {
        // Let go of the file so the save can work on it.
        player.Pause();
        player.Source = null;
        try
        {
            // A successful save leaves the player without a source.
            await save();
        }
        catch
        {
            // The save failed, so reopen the file or the card plays nothing.
            player.Source = MediaSource.CreateFromUri(new Uri(result.File));
            throw;
        }
    }


    private void OnPlay(object sender, RoutedEventArgs args)
    {
        if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing) { ShowPaused(); return; }
        // From the end point or before the trim, play starts over at the start point.
        if (player.PlaybackSession.Position >= Range.End || player.PlaybackSession.Position < Range.Start) { player.PlaybackSession.Position = Range.Start; }
        player.Play();
        PlayGlyph.Glyph = "\uE769";
        Buttons.Label(PlayButton, Text.Pause, Text.Pause);
    }

    private void ShowPaused()
    {
        player.Pause();
        PlayGlyph.Glyph = "\uE768";
        Buttons.Label(PlayButton, Text.Play, Text.Play);
    }

    private void FollowPlayer()
    {
        // Position updates queued before the card closed can still arrive afterwards.
        if (isClosed) { return; }
        // Stops at the trim's end and rewinds to its start, so the next Play repeats only the
        // trimmed part.
        if (player.PlaybackSession.PlaybackState == MediaPlaybackState.Playing && player.PlaybackSession.Position >= Range.End)
        {
            ShowPaused();
            player.PlaybackSession.Position = Range.Start;
        }
        Timeline.Playhead = player.PlaybackSession.Position;
    }

    private void OnRangeChanged(ClipRange range, TimelinePart part)
    {
        // Shows the frame under the handle being moved.
        Seek(part == TimelinePart.Start ? range.Start : range.End);
        AllowGif();
        MeasureRange();
    }

    private void Seek(TimeSpan at)
    {
        // So grabbing a dot shows what it holds instead of playing on over it.
        ShowPaused();
        player.PlaybackSession.Position = at;
        Timeline.Playhead = at;
    }

    private void AllowGif()
    {
        // When GifPlan refuses the length, the holder's tooltip gives the reason.
        var allowed = GifPlan.Allows(Range.Length);
        SaveGifAction.IsAllowed = allowed;
        ToolTipService.SetToolTip(SaveGifHolder,
            allowed ? null : Text.GifTooLong);
    }

    private async void OnClose(object sender, RoutedEventArgs args) => await closeAction.RunAsync();

    private async void OnEscape(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Handled keeps Escape from reaching other handlers.
        args.Handled = true;
        await closeAction.RunAsync();
    }

    private async Task<bool> ConfirmCloseAsync()
    {
        // A take too short to matter closes without a question.
        if (!result.Duration.ConfirmsDiscard()) { return true; }
        deleteQuestion = Dialogs.Confirmation(Root.XamlRoot, Text.DeleteTitle, "",
            Text.Delete, Text.Cancel, ContentDialogButton.Close);
        // Only the primary button confirms; any other result keeps the card open. Clearing in
        // finally stops GiveWay from hiding a dialog that is already gone.
        try { return await deleteQuestion.ShowAsync() == ContentDialogResult.Primary; }
        finally { deleteQuestion = null; }
    }

    private void OnShare(object sender, RoutedEventArgs args)
    {
        var window = WindowSetup.Handle(this);
        var manager = DataTransferManagerInterop.GetForWindow(window);
        // Removing first keeps repeated Share clicks from subscribing twice.
        manager.DataRequested -= OnShareRequested;
        manager.DataRequested += OnShareRequested;
        DataTransferManagerInterop.ShowShareUIForWindow(window);
    }

    private async void OnShareRequested(DataTransferManager sender, DataRequestedEventArgs args)
    {
        // Unsubscribes on the first request, so each Share click serves one request.
        sender.DataRequested -= OnShareRequested;
        // The deferral holds the request open while the kept file may still be in the making.
        var deferral = args.Request.GetDeferral();
        try
        {
            // The kept file is handed over, so it is not deleted when the trim changes.
            var file = await StorageFile.GetFileFromPathAsync(await GiveKeptFileAsync());
            args.Request.Data.Properties.Title = file.Name;
            args.Request.Data.SetStorageItems(new[] { file });
            flow.Shared();
        }
        catch (Exception e) when (
            e is System.IO.IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            // Nothing to share: the share sheet says so.
            args.Request.FailWithDisplayText(Text.SaveFailed);
        }
        finally { deferral.Complete(); }
    }

    private async void OnDragStarting(UIElement sender, DragStartingEventArgs args)
    {
        var deferral = args.GetDeferral();
        try
        {
            // The file counts as handed out, so a trim made during or after the drag does not
            // delete it.
            var file = await StorageFile.GetFileFromPathAsync(await GiveKeptFileAsync());
            args.Data.SetStorageItems(new[] { file });
            args.Data.RequestedOperation = DataPackageOperation.Copy;
            args.AllowedOperations = DataPackageOperation.Copy;
        }
        catch (Exception e) when (
            e is System.IO.IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            args.Cancel = true;
        }
        finally { deferral.Complete(); }
    }

    private void OnDropCompleted(UIElement sender, DropCompletedEventArgs args)
    {
        // A completed drop hands the file on, so the card is done.
        if (args.DropResult != DataPackageOperation.None) { flow.Finish(CaptureActionKind.Drag); }
    }
}
