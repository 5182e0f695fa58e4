using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// Floating controls that pause, resume or stop the recording, with a clock of the time shown.
/// The clock's glyph is a dot while recording and a pause mark while paused.
/// </summary>
public sealed partial class RecordingControls : Window
{
    private readonly Action togglePause;
    private readonly Action stop;

    public RecordingControls(RecordingControlsText text, Action togglePause, Action stop, Action moved)
    {
        Text = text;
        this.togglePause = togglePause;
        this.stop = stop;

        InitializeComponent();
        WindowSetup.ReleaseBindingsOnClose(this, Bindings);
        WindowSetup.Floating(this, framed: false);
        Title = text.Controls;
        SystemBackdrop = new Microsoft.UI.Xaml.Media.DesktopAcrylicBackdrop();
        Show(shown: TimeSpan.Zero, isPaused: false);

        // The drag region follows every resize of the content.
        ((FrameworkElement)Root).SizeChanged += (_, _) => KeepDraggable();

        // Reports every move of the window.
        void position(AppWindow _, AppWindowChangedEventArgs args) { if (args.DidPositionChange) moved(); }
        AppWindow.Changed += position;
        WindowSetup.WhenClosed(this, () => AppWindow.Changed -= position);
    }

    public RecordingControlsText Text { get; }

    /// <summary>Sets the clock and how paused reads: its glyph swapping between a dot (recording) and a pause mark (paused).</summary>
    public void Show(TimeSpan shown, bool isPaused)
    {
        var clock = RecordingText.Clock(shown);
        // Refitting is needed only when the clock's length or the paused state changes, since only
        // those change the bar's width; before load, ShowFitted does the first fit.
        var moves = ((FrameworkElement)Root).IsLoaded && (clock.Length != Clock.Text.Length || isPaused != (PausedLabel.Visibility == Visibility.Visible));
        Clock.Text = clock;
        RecordGlyph.Visibility = isPaused ? Visibility.Collapsed : Visibility.Visible;
        PausedGlyph.Visibility = PausedLabel.Visibility = isPaused ? Visibility.Visible : Visibility.Collapsed;
        PauseGlyph.Glyph = isPaused ? "\uE768" : "\uE769";
        PauseLabel.Text = isPaused ? Text.Resume : Text.Pause;

        // The button's name answers the same change, since what it does has changed with it.
        var name = isPaused ? Text.ResumeRecording : Text.PauseRecording;
        AutomationProperties.SetName(PauseButton, name);
        ToolTipService.SetToolTip(PauseButton, name);
        // The window keeps its centre and top, so the bar grows evenly both ways instead of only
        // rightwards.
        if (moves) RecordingChrome.Refit(this, size => RecordingChrome.KeepCentre(this, size));
    }

    private void KeepDraggable()
    {
        var xamlRoot = Root.XamlRoot;
        // Before the content is in a XAML tree there is no scale to turn points into pixels, so
        // the regions wait for the next size change.
        if (xamlRoot == null) return;
        var scale = xamlRoot.RasterizationScale;
        var client = AppWindow.ClientSize;
        var source = Microsoft.UI.Input.InputNonClientPointerSource.GetForWindowId(AppWindow.Id);
        // The whole client area drags the window; the passthrough rects below carve the buttons
        // out so clicks still reach them.
        source.SetRegionRects(Microsoft.UI.Input.NonClientRegionKind.Caption, new[] { new Windows.Graphics.RectInt32(0, 0, client.Width, client.Height) });
        source.SetRegionRects(Microsoft.UI.Input.NonClientRegionKind.Passthrough, new[] { Pixels(PauseButton, scale), Pixels(StopButton, scale) });
    }

    private static Windows.Graphics.RectInt32 Pixels(FrameworkElement element, double scale)
    {
        // The corner is taken relative to the window's content root, which gives client
        // coordinates in points.
        var corner = element.TransformToVisual(null).TransformPoint(new Windows.Foundation.Point(0, 0));
        // The corner is truncated and the size rounded up, so the passthrough rect covers every
        // pixel of the button.
        return new((int)(corner.X * scale), (int)(corner.Y * scale), (int)Math.Ceiling(element.ActualWidth * scale), (int)Math.Ceiling(element.ActualHeight * scale));
    }

    private void OnPause(object sender, RoutedEventArgs args) => togglePause();
    private void OnStop(object sender, RoutedEventArgs args) => stop();
}
