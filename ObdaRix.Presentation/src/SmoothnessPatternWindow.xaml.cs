using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ObdaRix.Application;
using ObdaRix.Text;
using System.Linq;
using Windows.Foundation;
using Windows.Graphics;
using Windows.UI;
using Shapes = Microsoft.UI.Xaml.Shapes;

namespace ObdaRix.Presentation;

/**
 * <summary>The smoothness test pattern: five shades of the accent colour sweeping left to
 * right.</summary>
 */
public sealed partial class SmoothnessPatternWindow : Window
{
    /// <summary>The window's pattern texts.</summary>
    public SmoothnessText Text { get; }

    /// <summary>The stop button's caption. The window has no title bar, so the pattern stops by
    /// its button or by Esc.</summary>
    public string StopTitle { get; }

    /// <summary>The theme colours of the five lanes, darkest first.</summary>
    private static readonly string[] LaneColours =
    [
        "SystemAccentColorDark2",
        "SystemAccentColorDark1",
        "SystemAccentColor",
        "SystemAccentColorLight1",
        "SystemAccentColorLight2",
    ];

    private readonly System.Action stop;
    /// <summary>The fixed clock the pattern is frozen at, if any.</summary>
    private readonly System.TimeSpan? still;
    /// <summary>The shapes, by lane and instance, all children of the lanes' canvas.</summary>
    private readonly FrameworkElement[ , ] shapes = new FrameworkElement[5, 3];
    private SmoothnessPatternLayout layout = new(0, 0);
    private System.TimeSpan? start;
    /// <summary>The display the pattern covers - to keep it there as the monitors come and go.</summary>
    private ulong? shownOn;

    /**
     * <summary>Opens the pattern on a monitor until stopped - fullscreen, borderless, always on top,
     * out of every switcher and with the stop button focused.</summary>
     * <param name="stop">Called when the pattern is stopped.</param>
     * <param name="still">The clock the pattern is frozen at; without it the pattern sweeps.</param>
     */
    public SmoothnessPatternWindow(Words words, MonitorBounds screen, System.Action stop, System.TimeSpan? still = null)
    {
        Text = words.Smoothness;
        StopTitle = words.Shell.Stop;
        this.stop = stop;
        this.still = still;
        InitializeComponent();
        WindowSetup.ReleaseBindingsOnClose(this, Bindings);
        Title = Text.PatternTitle;
        Ticker.Spacing = 120;

        for (var lane = 0; lane < 5; lane++)
        {
            // The lookup throws if the theme lacks one of these resources.
            var brush = new SolidColorBrush((Color)Microsoft.UI.Xaml.Application.Current.Resources[LaneColours[lane]]);
            for (var instance = 0; instance < 3; instance++)
            {
                // Even lanes carry rectangles and odd lanes ellipses, so neighbouring lanes differ
                // in shape as well as shade.
                shapes[lane, instance] = lane % 2 == 0
                    ? new Shapes.Rectangle { Fill = brush }
                    : new Shapes.Ellipse { Fill = brush };
                Lanes.Children.Add(shapes[lane, instance]);
            }
        }

        var presenter = OverlappedPresenter.Create();
        presenter.SetBorderAndTitleBar(false, false);
        presenter.IsAlwaysOnTop = true;
        presenter.IsResizable = false;
        presenter.IsMaximizable = false;
        presenter.IsMinimizable = false;
        AppWindow.SetPresenter(presenter);
        AppWindow.IsShownInSwitchers = false;
        AppWindow.MoveAndResize(new RectInt32(screen.Left, screen.Top, screen.Width, screen.Height));
        Root.Loaded += (_, _) => StopButton.Focus(FocusState.Programmatic);

        if (still == null)
        {
            // Only a sweeping pattern subscribes; a frozen one never redraws by itself.
            Microsoft.UI.Xaml.Media.CompositionTarget.Rendering += OnRendering;
            // CompositionTarget.Rendering is static, so without this unsubscribe the closed window
            // would keep being drawn and kept alive.
            WindowSetup.WhenClosed(this, () => Microsoft.UI.Xaml.Media.CompositionTarget.Rendering -= OnRendering);
        }
    }

    /// <summary>Whether the pattern covers the display's rectangle - a value compare of the
    /// bounds.</summary>
    public bool IsOn(MonitorBounds screen)
    {
        var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.None)?.OuterBounds;
        return area is { } r
            && r.X == screen.Left && r.Y == screen.Top && r.Width == screen.Width && r.Height == screen.Height;
    }

    /// <summary>Raised once the pattern's display is gone.</summary>
    public event System.Action LeftScreen;

    /// <summary>Keeps the pattern on its display - unplugging the monitor otherwise strands it where
    /// it was.</summary>
    public void FollowScreen()
    {
        // Null when the window is on no display; Reframe then does nothing, so the pattern is
        // never followed.
        shownOn = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.None)?.DisplayId.Value;
        var monitors = DisplayArea.CreateWatcher();
        // Watcher events can come off the UI thread, so Reframe is queued onto the window's
        // dispatcher before it touches AppWindow.
        TypedEventHandler<DisplayAreaWatcher, DisplayArea> changed = (_, _) => DispatcherQueue.TryEnqueue(Reframe);
        monitors.Updated += changed;
        monitors.Removed += changed;
        monitors.Start();
        // Any move or resize of the window puts it back.
        TypedEventHandler<AppWindow, AppWindowChangedEventArgs> moved = (_, change) =>
        {
            if (change.DidPositionChange || change.DidSizeChange)
            {
                Reframe();
            }
        };
        AppWindow.Changed += moved;
        WindowSetup.WhenClosed(this, () =>
        {
            // Cleared first so a Reframe already queued by the watcher returns at once after
            // close.
            shownOn = null;
            monitors.Stop();
            monitors.Updated -= changed;
            monitors.Removed -= changed;
            AppWindow.Changed -= moved;
        });
    }

    /**
     * <summary>Puts the pattern back over its display after Windows moved or resized it - to that
     * display's current bounds.</summary>
     */
    private void Reframe()
    {
        if (shownOn is not { } id)
        {
            return;
        }
        var area = DisplayArea.GetFromWindowId(AppWindow.Id, DisplayAreaFallback.None);
        // A null area means the window now lies on no display; a different id means Windows moved
        // it to another monitor. Either way the covered display counts as gone, and clearing
        // shownOn first keeps LeftScreen from being raised twice.
        if (area?.DisplayId.Value != id)
        {
            shownOn = null;
            // The display the pattern covered is gone.
            LeftScreen?.Invoke();
            return;
        }
        var bounds = area.OuterBounds;
        // Moving only on a real mismatch matters because MoveAndResize raises AppWindow.Changed,
        // which calls Reframe again; with equal bounds that second pass does nothing, so the loop
        // ends.
        if (AppWindow.Position.X != bounds.X || AppWindow.Position.Y != bounds.Y || AppWindow.Size.Width != bounds.Width
            || AppWindow.Size.Height != bounds.Height)
        {
            AppWindow.MoveAndResize(bounds);
        }
    }

    /**
     * <summary>The window resized - everything is laid out again.</summary>
     */
    private void OnSizeChanged(object sender, SizeChangedEventArgs args)
    {
        layout = new SmoothnessPatternLayout(args.NewSize.Width, args.NewSize.Height);
        // Sizes scale with the height but never drop below a floor, e.g. a 1080 px tall window
        // gives a 75.6 px frame counter, while 400 px stays at 36.
        FrameText.FontSize = System.Math.Max(36, layout.Height * 0.07);
        ClockText.FontSize = System.Math.Max(20, layout.Height * 0.035);
        var tickerSize = System.Math.Max(17, layout.Height * 0.026);
        foreach (var tickerItem in Ticker.Children.OfType<TextBlock>())
        {
            tickerItem.FontSize = tickerSize;
        }
        Lanes.Width = TickerLane.Width = layout.Width;
        Lanes.Height = layout.LanesHeight;
        // One and a half times the font size leaves room for the line height so glyphs are not cut
        // by the clip.
        TickerLane.Height = tickerSize * 1.5;
        // Shapes beyond the lanes' edges stay hidden.
        Lanes.Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, layout.Width, Lanes.Height) };
        TickerLane.Clip = new RectangleGeometry { Rect = new Windows.Foundation.Rect(0, 0, layout.Width, TickerLane.Height) };
        foreach (var shape in shapes)
        {
            // Rectangles get rounded corners at 28% of the side, e.g. a 100 px side gives a 28 px
            // radius; ellipses need none.
            shape.Height = shape.Width = layout.ShapeSide;
            if (shape is Shapes.Rectangle box)
            {
                box.RadiusX = box.RadiusY = layout.ShapeSide * 0.28;
            }
        }
        // A frozen pattern is drawn only here, at its fixed clock; a sweeping one is redrawn each
        // frame anyway, so zero just fills the gap until the first render.
        Draw(still ?? System.TimeSpan.Zero);
    }

    private void OnRendering(object sender, object args)
    {
        var now = ((RenderingEventArgs)args).RenderingTime;
        // The first rendered frame fixes the start, so the sweep and the frame counter begin at
        // zero whenever the window first renders rather than at the process clock.
        start ??= now;
        Draw(now - start.Value);
    }

    /**
     * <summary>Paints the frame at the given point of the cycle.</summary>
     */
    private void Draw(System.TimeSpan elapsed)
    {
        var tick = SmoothnessPatternLayout.Tick(elapsed);
        FrameText.Text = Text.Frame(SmoothnessPatternLayout.FrameNumber(elapsed));
        ClockText.Text = Text.Clock(elapsed);
        for (var lane = 0; lane < 5; lane++)
        {
            for (var instance = 0; instance < 3; instance++)
            {
                Canvas.SetLeft(shapes[lane, instance], layout.ShapeX(lane, instance, tick));
                Canvas.SetTop(shapes[lane, instance], layout.LaneY(lane));
            }
        }
        // The ticker repeats one text four times; shifting by one copy's width plus the 120
        // spacing makes the wrap back to the start land on an identical picture, so the loop shows
        // no seam.
        TickerShift.X = SmoothnessPatternLayout.TickerOffset(tick, ((FrameworkElement)Ticker.Children[0]).ActualWidth + 120);
    }

    /// <summary>Esc stops the pattern too.</summary>
    private void OnEscape(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Marked handled so the Escape key goes no further once it has stopped the pattern.
        args.Handled = true;
        Stop();
    }

    private void OnStop(object sender, RoutedEventArgs args) => Stop();

    private void Stop()
    {
        // One stop only - a second tap in the meantime would report the ending twice.
        if (!StopButton.IsEnabled)
        {
            return;
        }

        // Held open and disabled while the stop is dealt with.
        StopButton.IsEnabled = false;
        StopRing.IsActive = true;
        StopRing.Visibility = Visibility.Visible;
        // The button stays disabled afterwards, so the stop callback runs at most once per window.
        stop();
    }
}
