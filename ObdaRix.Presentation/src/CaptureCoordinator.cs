/*
 * Runs the interactive screenshot flow: capture requests from the feature are queued onto the UI
 * thread, shown as one overlay per screen, and turned into a CaptureSession once a screen, area or
 * window is chosen, either directly or by the user. The session then gets copied, saved,
 * recognised as text, handed off for recording, or opened in the editor with an action bar whose
 * commands all pass through RunAsync. The fields isOpen, session, desktop and action carry the
 * state between these steps, and End resets them. A display watcher ends the capture if monitors
 * change, and a timer can re-freeze the desktop and retake the same crop. Toasts and pins reuse
 * the same screen-unit geometry.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.Win32;
using Microsoft.Windows.Storage.Pickers;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using System.IO;
using System.Runtime.InteropServices;
using Windows.System;
using DataPackageOperation = Windows.ApplicationModel.DataTransfer.DataPackageOperation;
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;

namespace ObdaRix.Presentation;

public sealed partial class CaptureCoordinator : IDisposable
{
    /// <summary>
    /// Taken from the constructing thread, so the coordinator must be built on the UI thread;
    /// feature requests and display changes are queued back onto it.
    /// </summary>
    private readonly DispatcherQueue ui = DispatcherQueue.GetForCurrentThread();
    /// <summary>
    /// Keyed by screen bounds in desktop pixels; overlays are reused across captures and only
    /// hidden, never removed, until Dispose closes them.
    /// </summary>
    private readonly Dictionary<DesktopRect, OverlayWindow> overlays = [];
    private readonly List<PinWindow> pins = [];

    private readonly ScreenshotFeature feature;
    private readonly ScreenshotsText text;
    private readonly Action<AnalyticsScreen> appeared;
    private readonly Func<bool> isRecording;

    private ToastWindow? toast;
    private DisplayAreaWatcher? watcher;
    /// <summary>
    /// isRunning blocks a second command while one is still awaiting; isOpen is true from OpenAsync
    /// or OpenAgain until End.
    /// </summary>
    private bool isRunning, isOpen;
    /// <summary>
    /// Kept only between OpenAsync and CompleteAsync, so Switch can still take a direct capture
    /// before the user picks anything.
    /// </summary>
    private FrozenDesktop? desktop;
    private CaptureAction action;
    private CaptureSession? session;
    private ActionBar? bar;
    private OverlayWindow? underPointer;
    /// <summary>
    /// Screen bounds plus the selection, replayed by RepeatLastArea only while a screen with the
    /// same bounds exists.
    /// </summary>
    private (DesktopRect, ScreenRect)? lastArea;
    /// <summary>
    /// Set by End only when a session is passed in, as with cancel, copy or save, and restored by
    /// RestoreLastCapture.
    /// </summary>
    private CaptureSession? lastCapture;
    private IReadOnlyList<MonitorArea> monitors = [];
    private TimerCountdown? countdown;

    public CaptureCoordinator(ScreenshotFeature feature, ScreenshotsText text,
        Action<AnalyticsScreen> appeared, Func<bool> isRecording)
    {
        this.feature = feature;
        this.text = text;
        this.appeared = appeared;
        this.isRecording = isRecording;
        feature.Requested += OnRequested;
    }

    public Func<CaptureSession, ICaptureMarkup>? MarkupFor { get; set; }

    public event Action<RecordingPick>? RecordRequested;
    public event Action? MemoryChanged;

    public bool HasLastCapture => lastCapture is not null;

    /// <summary>
    /// Does nothing while a capture is open or when no overlay has been made for the remembered
    /// screen's bounds.
    /// </summary>
    public void RestoreLastCapture()
    {
        if (!isOpen && lastCapture is { } capture
            && overlays.TryGetValue(capture.Screen.Screen.Bounds, out var overlay))
        {
            feature.CaptureReopened();
            feature.Used(CaptureActionKind.LastCapture);
            OpenAgain(overlay, capture);
        }
    }

    // MARK: - Keys

    internal bool CaptureKey(VirtualKey key, VirtualKeyModifiers modifiers)
    {
        // Returns true when the key is handled; plain Enter copies like Ctrl+C, and RunAsync
        // ignores commands when no session is open.
        switch (key)
        {
            case VirtualKey.C when modifiers == VirtualKeyModifiers.Control:
                RunAsync(CaptureCommand.Copy);
                return true;
            case VirtualKey.S when modifiers == VirtualKeyModifiers.Control:
                RunAsync(CaptureCommand.Save);
                return true;
            case VirtualKey.S when modifiers == (VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift):
                RunAsync(CaptureCommand.SaveAs);
                return true;
            case VirtualKey.C when modifiers == (VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift):
                RunAsync(CaptureCommand.CopyText);
                return true;
            case VirtualKey.Enter when modifiers == VirtualKeyModifiers.None:
                RunAsync(CaptureCommand.Copy);
                return true;
            default:
                return false;
        }
    }

    public void Dispose()
    {
        // Unsubscribes first so no new request can reopen overlays while they are closing.
        feature.Requested -= OnRequested;
        CloseCountdown();
        StopWatching();
        foreach (var overlay in overlays.Values) overlay.Close();
        // ToList loops over a snapshot, so the loop still works if closing a pin removes it from
        // pins through Forget.
        foreach (var pin in pins.ToList()) pin.Close();
        toast?.Close();
    }

    internal bool ShowsLoupe { get; private set; }

    internal void PointerIsOver(OverlayWindow overlay)
    {
        // Clears the loupe and hover on the screen the pointer left, so only one overlay shows
        // them at a time.
        if (underPointer == overlay) return;
        underPointer?.ShowLoupe(null);
        underPointer?.ShowHover(null);
        underPointer = overlay;
    }

    internal void Showing(nint window) => feature.ExcludeFromCaptures(window, isRecording());

    internal void BringToFront(nint window) => feature.BringToFront(window);

    internal void ShowCrosshair() => feature.Cursors.ShowCrosshair();

    internal void SelectScreenUnderPointer()
    {
        // Falls back to the first shown overlay when the pointer is over none; the area is the
        // whole screen in screen units.
        if ((underPointer ?? overlays.Values.FirstOrDefault(overlay => overlay.IsShown)) is { Screen: { } screen } overlay)
            Selected(overlay, new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height), CaptureMode.Screen);
    }

    // MARK: - Overlay callbacks

    internal void Selected(OverlayWindow overlay, ScreenRect area, CaptureMode mode)
    {
        // Once a session exists, further selections are ignored until End clears it.
        if (overlay.Screen is { } screen && session is null)
            _ = CompleteAsync(overlay, screen, area, mode);
    }

    public void RecordOpenCapture(RecordingFormat format)
    {
        if (session is { } capture) Record(capture, format);
    }

    internal void CropChanged(CaptureSession capture)
    {
        capture.Markup?.CropChanged(capture.Crop);
        OverlayOf(capture)?.ShowArea(capture.Crop);
    }

    internal void CropSettled(CaptureSession capture, ScreenRect from) =>
        capture.Markup?.CropSettled(from);

    internal void MarkupMovedCrop(ICaptureMarkup markup, ScreenRect crop)
    {
        // Ignores crop moves from markup that no longer belongs to the open session.
        if (session is not { } capture || capture.Markup != markup) return;
        // Limit keeps the moved crop within the session's bounds before the overlay redraws it.
        capture.Crop = capture.Limit(crop);
        OverlayOf(capture)?.ShowArea(capture.Crop);
    }

    internal void Escape()
    {
        // With a session open, the capture is remembered through End(capture); while still
        // selecting, everything closes without remembering.
        if (session is { } capture)
        {
            feature.Used(CaptureActionKind.Cancel);
            End(capture);
        }
        else End();
    }

    // MARK: - Flow

    private void OnRequested(CaptureRequest request) => ui.TryEnqueue(() =>
    {
        CancelTimer();
        if (request.Desktop is { } frozen && !isOpen)
            _ = OpenAsync(frozen, request.Action, request.Screen);
        else if (request.Action == action && isOpen)
            Escape();
        else if (isOpen)
            Switch(request.Action, request.Screen);
    });

    private async Task OpenAsync(FrozenDesktop frozen, CaptureAction requested, nint? screen)
    {
        var showsLoupe = feature.ShowsLoupe;
        // State is set before any await so requests arriving during the overlay awaits already see
        // an open capture.
        isOpen = true;
        this.desktop = frozen;
        action = requested;
        session = null;
        ShowsLoupe = showsLoupe;
        monitors = Monitors(frozen);
        StartWatching();

        // Screen and repeat-area actions skip selection entirely.
        if (Direct(frozen, requested, screen) is var (target, area, mode))
        {
            await CompleteAsync(OverlayFor(target), target, area, mode);
            return;
        }

        // Hides overlays whose screen is absent from this frozen desktop, such as a monitor that
        // has since been disconnected.
        foreach (var overlay in overlays.Values.Where(overlay =>
            !frozen.Screens.Any(still => still.Screen.Bounds == overlay.Screen?.Screen.Bounds)))
            overlay.Hide();

        // OrderBy on a bool puts false first, so the screen under the pointer gets its overlay
        // shown last.
        foreach (var shown in frozen.Screens.OrderBy(still => still == frozen.ScreenUnderPointer))
            await OverlayFor(shown).SelectAsync(shown, frozen.Windows);

        underPointer = OverlayFor(frozen.ScreenUnderPointer);
    }

    private (FrozenScreen, ScreenRect, CaptureMode)? Direct(FrozenDesktop frozen,
        CaptureAction requested, nint? screen)
    {
        switch (requested)
        {
            case CaptureAction.CaptureScreen:
                // Prefers the screen whose monitor handle came with the request, else the one
                // under the pointer.
                var current = frozen.Screens.FirstOrDefault(still => still.Screen.Monitor == screen) ?? frozen.ScreenUnderPointer;
                return (current, new ScreenRect(0, 0, current.Size.Width, current.Size.Height), CaptureMode.Screen);
            // Returns null when the remembered screen bounds no longer exist, which falls back to
            // interactive selection.
            case CaptureAction.RepeatLastArea when lastArea is var (bounds, area):
                if (frozen.Screens.FirstOrDefault(still => still.Screen.Bounds == bounds) is { } still)
                    return (still, area, CaptureMode.RepeatArea);
                break;
        }
        return null;
    }

    private void Switch(CaptureAction requested, nint? screen)
    {
        // With a session open only CaptureText and RecordScreen act on it; other actions are
        // ignored.
        if (session is { } capture)
        {
            if (requested == CaptureAction.CaptureText) RunAsync(CaptureCommand.CopyText);
            if (requested == CaptureAction.RecordScreen) Record(capture);
        }
        else
        {
            action = requested;
            // The task is not awaited, so the switch returns before the capture finishes.
            if (desktop is { } frozen && Direct(frozen, requested, screen) is var (target, area, mode))
                CompleteAsync(OverlayFor(target), target, area, mode);
        }
    }

    private async Task CompleteAsync(OverlayWindow overlay, FrozenScreen screen, ScreenRect area, CaptureMode mode)
    {
        foreach (var other in overlays.Values.Where(other => other != overlay)) other.Hide();

        // A window is attached only in Window mode and only when its on-screen rectangle equals
        // the selected area exactly.
        var picked = mode == CaptureMode.Window ? PickedWindow(desktop?.Windows ?? [], screen, area) : null;
        // Cleared before anything else can await, so a later Switch cannot start a second direct
        // capture.
        desktop = null;
        var captured = CaptureSession.Whole(screen, action, area, monitors, picked);
        // Full-screen captures are not remembered as an area.
        if (mode is CaptureMode.Area or CaptureMode.Window or CaptureMode.RepeatArea)
        {
            lastArea = (screen.Screen.Bounds, area);
            MemoryChanged?.Invoke();
        }

        if (action == CaptureAction.RecordScreen)
        {
            // Recording takes over; End runs without storing the session as the last capture.
            Record(captured, window: picked);
            return;
        }

        // Text captures are reported as Text mode whatever selection produced them.
        feature.Taken(action == CaptureAction.CaptureText ? CaptureMode.Text : mode, screen);
        session = captured;

        if (action == CaptureAction.CaptureText)
        {
            // The overlay hides before recognition, and End then closes without remembering the
            // capture.
            overlay.Hide();
            await CopyTextAsync(captured);
            End();
            return;
        }

        // Copy and save go through RunAsync, which needs the session set above.
        switch (feature.AfterCapture)
        {
            case AfterCapture.CopyAndClose: await RunAsync(CaptureCommand.Copy); break;
            case AfterCapture.SaveAndClose: await RunAsync(CaptureCommand.Save); break;
            default: await EditAsync(overlay, captured); break;
        }
    }

    private void OpenAgain(OverlayWindow overlay, CaptureSession capture)
    {
        isOpen = true;
        StartWatching();
        _ = EditAsync(overlay, capture);
    }

    private async Task EditAsync(OverlayWindow overlay, CaptureSession capture)
    {
        session = capture;
        // Markup is created once and kept on the session, so a reopened capture keeps its earlier
        // edits.
        capture.Markup ??= MarkupFor?.Invoke(capture);
        // A new bar each time; its timer control starts from the stored TimerSeconds and calls
        // StartTimer.
        bar = new(text, command => RunAsync(command), new(text, feature.TimerSeconds, StartTimer));
        await overlay.EditAsync(capture, bar);
        appeared(AnalyticsScreen.ScreenshotEditor);
    }

    private void End(CaptureSession? remembered = null)
    {
        CloseCountdown();
        foreach (var overlay in overlays.Values) overlay.Hide();
        StopWatching();
        isOpen = false;
        desktop = null;
        session = null;
        bar = null;
        underPointer = null;
        if (remembered is not null)
        {
            lastCapture = remembered;
            MemoryChanged?.Invoke();
        }
        feature.CaptureClosed();
    }

    // MARK: - Plumbing

    private OverlayWindow OverlayFor(FrozenScreen screen)
    {
        // Overlays are created lazily, one per distinct screen bounds.
        var bounds = screen.Screen.Bounds;
        if (!overlays.TryGetValue(bounds, out var overlay))
        {
            overlay = new(this, text);
            overlays[bounds] = overlay;
        }
        return overlay;
    }

    private OverlayWindow? OverlayOf(CaptureSession capture) =>
        overlays.GetValueOrDefault(capture.Screen.Screen.Bounds);

    private void StartWatching()
    {
        // Idempotent while a watcher runs.
        if (watcher is not null) return;
        var displayWatcher = DisplayArea.CreateWatcher();
        var isListed = false;
        // Added fires for displays that already exist during the initial listing, so changes count
        // only after enumeration completes.
        displayWatcher.EnumerationCompleted += (_, _) => isListed = true;
        displayWatcher.Added += OnDisplaysChanged;
        displayWatcher.Removed += OnDisplaysChanged;

        void OnDisplaysChanged(DisplayAreaWatcher watcher, DisplayArea area)
        {
            if (isListed) ui.TryEnqueue(() =>
            {
                // A queued change from a watcher that has since been stopped or replaced is
                // ignored.
                if (this.watcher == displayWatcher) End();
            });
        }

        watcher = displayWatcher;
        displayWatcher.Start();
    }

    private void StopWatching()
    {
        watcher?.Stop();
        watcher = null;
    }

    private void Record(CaptureSession capture, RecordingFormat? format = null,
        WindowFrame? window = null)
    {
        // Passes the crop in screen units with the monitor list; a null format or window leaves
        // those choices to the receiver.
        RecordRequested?.Invoke(new(capture.Screen, capture.Crop, format, window, capture.Monitors));
        End();
    }

    private static WindowFrame? PickedWindow(IReadOnlyList<WindowFrame> windows,
        FrozenScreen screen, ScreenRect area) =>
        windows.FirstOrDefault(window => window.Frame.OverlapArea(screen.Screen.Bounds) > 0
            && OnScreen(window, screen) == area);

    /// <summary>
    /// Converts desktop pixels to screen units: a window at X 2120 on a screen at X 1920 with scale
    /// 2 starts at (2120 − 1920) / 2 = 100.
    /// </summary>
    private static ScreenRect OnScreen(WindowFrame window, FrozenScreen screen)
    {
        var bounds = screen.Screen.Bounds;
        var scale = screen.Scale;
        return SelectionGeometry.Clamp(new(
            (window.Frame.X - bounds.X) / scale,
            (window.Frame.Y - bounds.Y) / scale,
            window.Frame.Width / scale,
            window.Frame.Height / scale), screen.Size);
    }

    private static IReadOnlyList<MonitorArea> Monitors(FrozenDesktop frozen)
    {
        List<MonitorArea> list = [];
        list.AddRange(frozen.Screens.Select(still =>
        {
            var bounds = still.Screen.Bounds;
            // The work area comes from the display nearest the screen bounds.
            var work = DisplayArea.GetFromRect(new(bounds.X, bounds.Y, bounds.Width, bounds.Height),
                DisplayAreaFallback.Nearest).WorkArea;
            // DPI is 96 times the scale, rounded: scale 1.25 gives 120.
            return new MonitorArea(bounds, new(work.X, work.Y, work.Width, work.Height), (int)Math.Round(96 * still.Scale));
        }));
        return list.AsReadOnly();
    }

    // MARK: - Timer

    private void StartTimer(int seconds)
    {
        // Starts only when no countdown runs, a session is open, its overlay exists and its
        // monitor is listed.
        if (countdown is null && session is { } capture
            && OverlayOf(capture) is { } overlay
            && capture.Monitors.FirstOrDefault(each => each.Bounds == capture.Screen.Screen.Bounds) is { } monitor)
        {
            // The chosen duration is stored as the next default.
            feature.TimerSeconds = seconds;
            overlay.Conceal();
            toast?.Hide();
            // The countdown gets the crop in pixels; finishing retakes and cancelling calls
            // CancelTimer.
            countdown = new(text, seconds, capture.Screen.Pixels(capture.Crop), monitor,
                feature, Showing, () => RetakeAsync(capture, seconds), CancelTimer);
        }
    }

    private void CancelTimer()
    {
        // Without an open session there is no overlay to reveal, so nothing happens.
        if (countdown is not null && session is { } capture)
        {
            CloseCountdown();
            OverlayOf(capture)?.Reveal();
        }
    }

    private void CloseCountdown()
    {
        countdown?.Close();
        countdown = null;
    }

    private async Task RetakeAsync(CaptureSession capture, int seconds)
    {
        var freshened = await feature.FreezeAgainAsync();
        // The countdown may have been cancelled or the capture ended while freezing; then the new
        // desktop is dropped.
        if (countdown is null || session != capture) return;
        CloseCountdown();
        if (freshened is not null && RetakeTarget(freshened, capture) is var (screen, window))
        {
            feature.TimedCaptureTaken(seconds);
            var overlay = OverlayFor(screen);
            // The retake may land on another screen, so the previous overlay is hidden there.
            if (OverlayOf(capture) is { } previous && previous != overlay) previous.Hide();
            await EditAsync(overlay, capture.Retaken(screen, window is null
                ? capture.Crop : OnScreen(window, screen), window));
        }
        else OverlayOf(capture)?.Reveal();
    }

    private static (FrozenScreen, WindowFrame?)? RetakeTarget(FrozenDesktop frozen, CaptureSession capture)
    {
        // The picked window survives the retake by handle, wherever it now sits; the rectangle
        // only falls back when that window has gone.
        var picked = capture.Window;
        var window = picked is null ? null : frozen.Windows.FirstOrDefault(each => each.Handle == picked.Handle);
        if (window is not null && frozen.Screens
            .Where(each => each.Screen.Bounds.OverlapArea(window.Frame) > 0)
            .MaxBy(each => each.Screen.Bounds.OverlapArea(window.Frame)) is { } screen)
            return (screen, window);

        // With no surviving window, uses the screen with the original bounds, or gives up if it is
        // gone.
        return frozen.Screens.FirstOrDefault(each => each.Screen.Bounds == capture.Screen.Screen.Bounds) is { } fallback
            ? (fallback, null) : null;
    }

    // MARK: - Commands

    private async Task RunAsync(CaptureCommand command)
    {
        // Ignored with no session or while another command is still awaiting; the finally resets
        // the flag even on failure.
        if (session is not { } capture || isRunning) return;
        isRunning = true;
        try
        {
            switch (command)
            {
                case CaptureCommand.Close:
                    feature.Used(CaptureActionKind.Cancel);
                    End(capture);
                    break;
                case CaptureCommand.CopyText:
                    await CopyTextAsync(capture);
                    break;
                case CaptureCommand.Copy:
                    // A busy clipboard keeps the editor open instead of ending; the toast still
                    // anchors at the capture's crop after End.
                    if (!await Pictures.CopyAsync(await capture.FlattenAsync()))
                    {
                        await KeepOpenAsync(capture);
                        Toast(capture, text.ClipboardBusy);
                        break;
                    }
                    feature.Used(CaptureActionKind.Copy);
                    End(capture);
                    Toast(capture, text.Copied);
                    break;
                case CaptureCommand.Save:
                    await SaveAsync(capture, null);
                    break;
                case CaptureCommand.SaveAs:
                    if (await AskPathAsync(capture) is { } path) await SaveAsync(capture, path);
                    break;
                case CaptureCommand.Pin:
                    await PinAsync(capture);
                    break;
                default:
                    await ShareAsync(capture);
                    break;
            }
        }
        finally { isRunning = false; }
    }

    private async Task CopyTextAsync(CaptureSession capture)
    {
        // The bar may be null for text-only captures that never opened the editor.
        if (this.bar is { } bar) bar.IsRecognizing = true;
        var text = await feature.RecognizeAsync(capture.Original);
        if (this.bar is { } done) done.IsRecognizing = false;
        // Text captures are already counted through Taken, so only editor-initiated recognition is
        // counted here.
        if (capture.Action != CaptureAction.CaptureText) feature.Used(CaptureActionKind.Text);
        if (text.Length == 0)
        {
            Toast(capture, this.text.NoText);
            return;
        }
        // The toast quotes only the first line of the recognised text.
        Toast(capture, Pictures.CopyText(text) ? this.text.TextCopied(text.Split('\n')[0]) : this.text.ClipboardBusy);
    }

    // MARK: - Saving

    private async Task SaveAsync(CaptureSession capture, string? path)
    {
        // Flattening sits outside the try, so only save errors are caught below.
        var image = await capture.FlattenAsync();
        try
        {
            // An explicit path saves and closes without a toast.
            if (path is not null)
            {
                await feature.SaveAsAsync(image, capture.Screen.Scale, path);
                End(capture);
                return;
            }
            var saved = await feature.SaveAsync(image, capture.Screen.Scale, text.FileName(DateTime.Now));
            // Keeps only the folder's own name: a folder ending in "Pictures" plus a trailing
            // separator yields "Pictures".
            var folder = Path.GetFileName(saved.Folder.TrimEnd(Path.DirectorySeparatorChar));
            End(capture);
            Toast(capture, saved.FolderWasMissing ? text.FolderMissing(folder) : text.SavedTo(folder),
                text.ShowInExplorer, () => RevealAsync(saved));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            // IO and permission failures show a dialog and leave the capture open for another try.
            await AlertAsync(capture, error.Message);
        }
    }

    public void ShowRecordingNotice(DesktopRect bounds, double scale, ScreenRect area, RecordingNotice notice)
    {
        // Recording notices share the capture toast window.
        toast ??= new(feature.KeepOutOfStills, Showing);
        if (notice.IsCopy)
        {
            toast.Show(bounds, scale, area, text.Copied, null, null);
            return;
        }
        // The reveal target is the recorded file, with its folder for launching.
        var folder = Path.GetDirectoryName(notice.File) ?? "";
        var name = Path.GetFileName(folder);
        toast.Show(bounds, scale, area,
            notice.FellBack ? text.FolderMissing(name) : text.SavedTo(name),
            text.ShowInExplorer, () => RevealAsync(new(notice.File, folder, notice.FellBack)));
    }

    private async Task AlertAsync(CaptureSession capture, string reason)
    {
        // The dialog needs the overlay's XamlRoot, so the editor is reopened first if it is not
        // showing.
        var overlay = await KeepOpenAsync(capture);
        await new Microsoft.UI.Xaml.Controls.ContentDialog
        {
            XamlRoot = overlay.Root,
            Title = text.SaveFailed,
            Content = reason,
            CloseButtonText = text.Ok
        }.ShowAsync();
    }

    private async Task<OverlayWindow> KeepOpenAsync(CaptureSession capture)
    {
        var overlay = OverlayOf(capture) ?? OverlayFor(capture.Screen);
        // Reopens the editor when this session is current but its overlay shows none, as after
        // copy-and-close.
        if (session == capture && overlay.Session != capture) await EditAsync(overlay, capture);
        return overlay;
    }

    private async Task<string?> AskPathAsync(CaptureSession capture)
    {
        var overlay = OverlayOf(capture);
        if (overlay is null) return null;

        var name = text.FileName(DateTime.Now);
        // The picker is parented to the overlay window and offers PNG only; null means cancelled
        // or no overlay.
        var picker = new FileSavePicker(overlay.Id)
        {
            SuggestedFileName = name,
            FileTypeChoices = { [text.PictureFileType] = new List<string> { ".png" } }
        };
        return (await picker.PickSaveFileAsync())?.Path;
    }

    private void Reopen(PinWindow pin)
    {
        // A pin cannot reopen while another capture is open.
        if (isOpen) return;

        pin.Close();
        feature.CaptureReopened();
        OpenAgain(OverlayFor(pin.Original.Screen), pin.Original);
    }

    private void Forget(PinWindow pin) => pins.Remove(pin);

    private void CopyPin(PinWindow pin)
    {
        _ = CopyPinAsync(pin);
    }

    private async Task CopyPinAsync(PinWindow pin)
    {
        // A pin copy never closes anything; a busy clipboard shows a toast beside the pin.
        if (await Pictures.CopyAsync(pin.Flattened)) feature.Used(CaptureActionKind.Copy);
        else Toast(pin, text.ClipboardBusy);
    }

    private static async Task RevealAsync(SavedPicture saved)
    {
        var options = new FolderLauncherOptions();
        // Selects the file in the folder only when it still exists.
        if (File.Exists(saved.Path)) options.ItemsToSelect.Add(await Windows.Storage.StorageFile.GetFileFromPathAsync(saved.Path));
        await Windows.System.Launcher.LaunchFolderPathAsync(saved.Folder, options);
    }

    private async Task ShareAsync(CaptureSession capture)
    {
        if (OverlayOf(capture) is not { } overlay) return;
        var image = await capture.FlattenAsync();
        var package = await Pictures.PackageAsync(image);
        package.Properties.Title = text.FileName(DateTime.Now);
        package.ShareCompleted += (_, _) => ui.TryEnqueue(() =>
        {
            if (session == capture)
            {
                feature.Used(CaptureActionKind.Share);
                End(capture);
            }
        });
        var manager = Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.GetForWindow(overlay.Handle);
        Windows.Foundation.TypedEventHandler<Windows.ApplicationModel.DataTransfer.DataTransferManager,
            Windows.ApplicationModel.DataTransfer.DataRequestedEventArgs>? requested = null;
        // The handler unsubscribes on its first request, so a later share from this window cannot
        // receive this package.
        requested = (_, args) =>
        {
            manager.DataRequested -= requested!;
            args.Request.Data = package;
        };
        manager.DataRequested += requested;
        Windows.ApplicationModel.DataTransfer.DataTransferManagerInterop.ShowShareUIForWindow(overlay.Handle);
    }

    // MARK: - Drag and drop

    internal async Task StartDragAsync(Microsoft.UI.Xaml.DragStartingEventArgs args)
    {
        // Without a session the drag is cancelled at once.
        if (session is not { } capture)
        {
            args.Cancel = true;
            return;
        }
        // The deferral holds the drag until the exported file is ready; the finally always
        // completes it.
        var deferral = args.GetDeferral();
        try
        {
            var image = await capture.FlattenAsync();
            var path = await feature.ExportAsync(image, capture.Screen.Scale, text.FileName(DateTime.Now));
            args.Data.RequestedOperation = DataPackageOperation.Copy;
            var file = await Windows.Storage.StorageFile.GetFileFromPathAsync(path);
            args.Data.SetStorageItems([file]);
            args.Data.SetBitmap(Windows.Storage.Streams.RandomAccessStreamReference.CreateFromFile(file));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            args.Cancel = true;
        }
        finally { deferral.Complete(); }
    }

    internal void Dropped(DataPackageOperation result)
    {
        // Only an accepted drop ends and remembers the capture.
        if (result != DataPackageOperation.None && session is { } capture)
        {
            feature.Used(CaptureActionKind.Drag);
            End(capture);
        }
    }

    // MARK: - Toast

    private void Toast(CaptureSession capture, string message, string? button = null, Action? onButton = null)
    {
        toast ??= new(feature.KeepOutOfStills, Showing);
        // The toast is anchored at the capture's crop in screen units.
        toast.Show(capture.Screen.Screen.Bounds, capture.Screen.Scale, capture.Crop, message, button, onButton);
    }

    private void Toast(PinWindow pin, string message)
    {
        toast ??= new(feature.KeepOutOfStills, Showing);

        // The popup is anchored at screen coordinates, so it is given the pin's area as that area.
        var bounds = DisplayArea.GetFromWindowId(pin.AppWindow.Id, DisplayAreaFallback.Nearest).OuterBounds;
        var position = pin.AppWindow.Position;
        var size = pin.AppWindow.Size;
        var scale = pin.Scale;
        // Pixels become display-relative units: a pin at X 2400 on a display at X 1920 with scale
        // 1.5 lands at 320.
        toast.Show(new(bounds.X, bounds.Y, bounds.Width, bounds.Height), scale,
            new((position.X - bounds.X) / scale, (position.Y - bounds.Y) / scale, size.Width / scale, size.Height / scale),
            message, null, null);
    }
}
