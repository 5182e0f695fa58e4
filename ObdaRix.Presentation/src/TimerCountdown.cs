/*
 * Shows the countdown for a timed capture and the flyout that sets its length. TimerCountdown
 * makes click-through edge windows and a frameless badge, hands each window's handle to the
 * caller's showing callback, then runs a one-second dispatcher timer whose ticks drive a
 * CountdownSeconds. That count writes the seconds into the badge and reports either finished or
 * cancelled. Close stops the timer and the count before closing every window, and does its work
 * only once. TimerFlyout reads a whole number of seconds from a slider and passes it to start
 * after hiding itself.
 */
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

// The countdown before a timed capture: edges around the area, a badge beside
// it showing the seconds left, and a clock that ticks once a second. None of
// these windows takes clicks, and the badge stays out of the picture.
internal sealed class TimerCountdown
{
    private const double BadgeSide = 36;

    private readonly ScreenshotFeature feature;
    private readonly List<RecordingEdge> edges;
    private readonly Window badge = new();
    private readonly TextBlock secondsLeftText = new() { FontSize = 17, FontWeight = FontWeights.SemiBold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
    private readonly DispatcherQueueTimer ticks;
    private readonly CountdownSeconds count;
    /// <summary>
    /// Set by the first Close, so any later call returns at once instead of stopping the timer and
    /// closing the windows a second time.
    /// </summary>
    private bool isClosed;

    public TimerCountdown(
        ScreenshotsText text,
        int seconds,
        DesktopRect area,
        MonitorArea monitor,
        ScreenshotFeature feature,
        Action<nint> showing,
        Action finished,
        Action cancelled)
    {
        this.feature = feature;
        edges = RecordingEdge.Around(text.Timer, area, monitor, feature);
        foreach (var edge in edges)
        {
            // Every edge goes through the same Prepare as the badge, so each one ignores clicks
            // before the caller first sees its handle.
            Prepare(WindowSetup.Handle(edge), showing);
        }

        badge.Content = new Grid
        {
            Width = BadgeSide,
            Height = BadgeSide,
            Children = { secondsLeftText },
        };
        WindowSetup.Floating(badge, framed: false);
        badge.SystemBackdrop = new DesktopAcrylicBackdrop();
        badge.Title = text.Timer;
        var handle = WindowSetup.Handle(badge);
        feature.MakeFrameless(handle, true);
        feature.KeepOutOfStills(handle);
        Prepare(handle, showing);
        // The badge is a square, so one converted side serves as both the width and the height
        // given to Beside when placing it next to the area.
        var side = RecordingChrome.Points(BadgeSide, monitor);
        WindowSetup.Place(badge.AppWindow, RecordingChrome.Beside(area, monitor, new(side, side)));
        badge.AppWindow.Show(activateWindow: false);

        // The timer and the post callback share the current thread's queue, so the ticks and any
        // posted work run on the thread that owns secondsLeftText.
        var queue = DispatcherQueue.GetForCurrentThread();
        ticks = queue.CreateTimer();
        ticks.Interval = TimeSpan.FromSeconds(1);
        count = new(
            seconds,
            feature,
            post: work => queue.TryEnqueue(() => work()),
            show: shown => secondsLeftText.Text = shown.ToString(System.Globalization.CultureInfo.CurrentCulture),
            // The clock stops before the capture is reported, so no tick
            // follows it.
            finished: () => { ticks.Stop(); finished(); },
            cancelled: cancelled);
        // Each tick only forwards to the count. The timer keeps repeating until the finished
        // callback or Close stops it.
        ticks.Tick += (_, _) => count.Tick();
        ticks.Start();
    }

    public void Close()
    {
        if (isClosed)
        {
            return;
        }

        isClosed = true;
        // The clock stops first, so no tick reaches the count or the windows while they are being
        // torn down.
        ticks.Stop();
        count.Stop();
        foreach (var edge in edges)
        {
            edge.Close();
        }

        badge.Close();
    }

    /// <summary>
    /// Clicks are made to pass through before showing runs, so the window never takes input.
    /// </summary>
    private void Prepare(nint window, Action<nint> showing)
    {
        feature.PassClicksThrough(window);
        showing(window);
    }
}

// The seconds to wait, from 1 to 15, on a slider with its count beside it,
// and a button that starts the countdown. The slider is named for screen
// readers.
internal sealed partial class TimerFlyout : Flyout
{
    public TimerFlyout(ScreenshotsText text, int seconds, Action<int> start)
    {
        var value = new TextBlock { Text = text.TimerSeconds(seconds), MinWidth = 32, VerticalAlignment = VerticalAlignment.Center };
        var slider = new Slider
        {
            Minimum = 1,
            Maximum = 15,
            StepFrequency = 1,
            SnapsTo = SliderSnapsTo.StepValues,
            Value = seconds,
            Width = 160,
            VerticalAlignment = VerticalAlignment.Center,
        };
        AutomationProperties.SetName(slider, text.Timer);
        // The label follows the slider. Snapping to whole steps makes the cast exact, so 7.0 shows
        // as 7.
        slider.ValueChanged += (_, args) => value.Text = text.TimerSeconds((int)args.NewValue);

        var run = new Button
        {
            Content = text.TimerStart,
            Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"],
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        run.KeyboardAccelerators.Add(new() { Key = Windows.System.VirtualKey.Enter });
        // The flyout hides before start runs, so it is gone when the countdown begins.
        run.Click += (_, _) => { Hide(); start((int)slider.Value); };

        Content = new StackPanel
        {
            Spacing = 8,
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Spacing = 12, Children = { slider, value } },
                run,
            },
        };
    }
}
