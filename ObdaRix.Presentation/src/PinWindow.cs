/*
 * Shows a captured, flattened picture in a frameless floating window beneath a thin bar with copy
 * and close buttons. A left drag on the picture or the bar moves the window, using desktop cursor
 * positions from the supplied pointer callback. The mouse wheel zooms between 0.25x and 4x and
 * resizes the window to match. Double-tapping the picture calls reopen, and Esc or the close
 * button closes the window. Each callback receives this instance; closed runs when the window
 * closes.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Graphics;
using Windows.System;

namespace ObdaRix.Presentation;

// A floating window for a captured picture: a top bar, while the rest shows
// the picture. Dragging, zooming and every action live here.

internal sealed class PinWindow
{
    private const double MinimumZoom = 0.25;
    private const double MaximumZoom = 4;
    private const double ZoomStep = 1.1;
    private const double BarHeight = 32;
    private const double BarMinimumWidth = 64;
    private readonly Window window = new();
    private readonly Grid root = new();
    private readonly Grid bar = new() { Height = BarHeight, BorderThickness = new(0, 0, 0, 1) };
    private readonly SizeInt32 pixels;
    private readonly Func<DesktopPoint?> pointer;
    private double zoom = 1;
    private WindowDrag? drag;

    public PinWindow(ScreenshotsText text, StillPicture flattened, CaptureSession original,
        RectInt32 place, Action<nint, bool> makeFrameless, Func<DesktopPoint?> pointer,
        Action<PinWindow> reopen, Action<PinWindow> copy, Action<PinWindow> closed)
    {
        Original = original;
        Flattened = flattened;
        this.pointer = pointer;
        // The placement size is kept as the picture area in physical pixels at zoom 1; WindowSize
        // scales it by the current zoom.
        pixels = new SizeInt32(place.Width, place.Height);
        var image = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Uniform };
        // Loading is not awaited, so the image appears once its source is ready.
        _ = ShowAsync(image, flattened);
        var actions = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 2,
            Margin = new(2, 2, 2, 1),
            HorizontalAlignment = HorizontalAlignment.Right,
            Children =
            {
                Buttons.Compact(Buttons.Glyph("\uE8C8", text.Copy, text.Copy, () => copy(this), Buttons.CompactGlyph)),
                Buttons.Compact(Buttons.Glyph("\uE711", text.Close, text.Close, window.Close, Buttons.CompactGlyph)),
            },
        };
        bar.Children.Add(actions);
        bar.BorderBrush = Theme("DividerStrokeColorDefaultBrush");
        bar.Background = root.Background = Theme("SolidBackgroundFillColorBaseBrush");
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(image, 1);
        root.Children.Add(bar);
        root.Children.Add(image);
        root.PointerPressed += OnPressed;
        root.PointerMoved += OnMoved;
        root.PointerReleased += (_, args) =>
        {
            // Releasing the button ends the drag; losing capture clears it too, so a drag never
            // outlives the capture.
            drag = null;
            root.ReleasePointerCapture(args.Pointer);
        };
        root.PointerCaptureLost += (_, _) => drag = null;
        root.PointerWheelChanged += OnWheel;
        image.DoubleTapped += (_, _) => reopen(this);
        // The host takes focus once loaded, so that Esc closes the window.
        var host = new ContentControl { Content = root, IsTabStop = true, UseSystemFocusVisuals = false };
        host.KeyDown += (_, args) => { if (args.Key == VirtualKey.Escape) window.Close(); };
        host.Loaded += (_, _) => host.Focus(FocusState.Programmatic);
        AutomationProperties.SetName(host, text.Pinned);
        window.Content = host;
        WindowSetup.Floating(window, framed: false);
        makeFrameless(WindowSetup.Handle(window), true);
        // The window's bottom edge lines up with the bottom of place, so the picture lands where
        // it was and the bar sits above it. With place.Y 10, place.Height 200 and a window height
        // of 248, Y would be -38 and is raised to the screen's top bound.
        var size = WindowSize(original.Screen.Scale);
        WindowSetup.Place(window.AppWindow, new RectInt32(place.X,
            Math.Max(place.Y + place.Height - size.Height, original.Screen.Screen.Bounds.Y),
            size.Width, size.Height));
        WindowSetup.WhenClosed(window, () => closed(this));
        window.Activate();
    }

    public CaptureSession Original { get; }
    public StillPicture Flattened { get; }
    public AppWindow AppWindow => window.AppWindow;
    /// <summary>
    /// Once the content is loaded, the live rasterization scale is used; before that, the capture
    /// screen's scale is used.
    /// </summary>
    public double Scale => root.XamlRoot?.RasterizationScale ?? Original.Screen.Scale;
    public void Close() => window.Close();

    private static async Task ShowAsync(Image image, StillPicture picture) =>
        image.Source = await Pictures.SourceAsync(picture);

    private static Brush Theme(string key) => (Brush)Microsoft.UI.Xaml.Application.Current.Resources[key];

    /// <summary>
    /// Width is at least the bar's minimum in pixels, and height adds the bar. At scale 1.5, a
    /// 50-pixel-wide picture gives a width of 96 and a bar of 48 pixels.
    /// </summary>
    private SizeInt32 WindowSize(double scale) => new(
        Math.Max((int)(pixels.Width * zoom), (int)Math.Ceiling(BarMinimumWidth * scale)), (int)(pixels.Height * zoom) + BarPixels(scale));

    internal static int BarPixels(double scale) => (int)Math.Round(BarHeight * scale);

    private void OnPressed(object sender, PointerRoutedEventArgs args)
    {
        // Drags start only from the image or the bar itself rather than its buttons, only with the
        // left button, and only when the cursor position is known.
        if (!(args.OriginalSource is Image || args.OriginalSource == bar) || !args.GetCurrentPoint(root).Properties.IsLeftButtonPressed ||
            pointer() is not { } cursor)
        {
            return;
        }
        _ = root.CapturePointer(args.Pointer);
        var origin = window.AppWindow.Position;
        // The drag keeps the window origin and the cursor position at press time; OnMoved moves
        // the window to whatever Place returns for the current cursor.
        drag = new WindowDrag(new DesktopPoint(origin.X, origin.Y), cursor);
    }

    private void OnMoved(object sender, PointerRoutedEventArgs args)
    {
        if (drag is { } held && pointer() is { } cursor)
        {
            var point = held.Place(cursor);
            window.AppWindow.Move(new PointInt32(point.X, point.Y));
        }
    }

    private void OnWheel(object sender, PointerRoutedEventArgs args)
    {
        var delta = args.GetCurrentPoint(root).Properties.MouseWheelDelta;
        // A positive delta multiplies the zoom by 1.1 and any other delta divides it; from 1, two
        // steps up give 1.21, and from 0.26 one step down is clamped to 0.25.
        zoom = Math.Clamp(delta > 0 ? zoom * ZoomStep : zoom / ZoomStep, MinimumZoom, MaximumZoom);
        window.AppWindow.Resize(WindowSize(Scale));
    }
}
