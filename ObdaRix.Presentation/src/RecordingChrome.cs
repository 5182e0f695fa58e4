using Windows.Graphics;
using Microsoft.UI.Xaml;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// Sizing and placement shared by the recording's floating chrome.
/// </summary>
internal static class RecordingChrome
{
    /// <summary>
    /// Makes the window frameless and places it at a token size. It then shows the window, activating
    /// it or not. Once its content has loaded, it sizes and places the window to fit that content.
    /// </summary>
    public static void ShowFitted(Window window, Func<SizeInt32, RectInt32> place, bool activate, Action<nint, bool> makeFrameless)
    {
        // The content must be a FrameworkElement, or this cast throws before anything is shown.
        var root = (FrameworkElement)window.Content;
        RoutedEventHandler? loaded = null;
        loaded = (_, _) =>
        {
            // The handler unhooks itself, so later reloads of the content leave the window's size
            // alone.
            root.Loaded -= loaded;
            Refit(window, place);
        };
        root.Loaded += loaded;
        makeFrameless(WindowSetup.Handle(window), true);
        // A one-by-one size only gives the window somewhere to sit until Loaded measures the real
        // content.
        WindowSetup.Place(window.AppWindow, place(new SizeInt32(1, 1)));
        if (activate)
        {
            window.Activate();
            return;
        }
        window.AppWindow.Show(false);
    }

    /// <summary>Measures the window's content, then sizes the client area to it and moves the window to where <paramref name="place"/> puts it.</summary>
    public static void Refit(Window window, Func<SizeInt32, RectInt32> place)
    {
        var element = (FrameworkElement)window.Content;
        // Measuring with infinite room gives the content's natural size, not one bounded by the
        // token window.
        element.Measure(new Windows.Foundation.Size(double.PositiveInfinity, double.PositiveInfinity));
        var scale = element.XamlRoot?.RasterizationScale ?? 1;
        // Points become device pixels rounded up, so 100.2 points at 1.5 scale gives 151 pixels,
        // not 150.
        var size = new SizeInt32((int)Math.Ceiling(element.DesiredSize.Width * scale), (int)Math.Ceiling(element.DesiredSize.Height * scale));
        var frame = place(size);
        // The move comes before the resize so the window never shows at the new size in the old
        // place.
        window.AppWindow.Move(new PointInt32(frame.X, frame.Y));
        window.AppWindow.ResizeClient(size);
    }

    /// <summary>
    /// Right-aligns the chrome with the area and keeps it within the work area. It goes below the
    /// area if there is room there and above it otherwise. Failing both, it sits just inside the
    /// area's lower edge.
    /// </summary>
    public static RectInt32 Beside(DesktopRect area, MonitorArea monitor, SizeInt32 size)
    {
        var gap = Points(8, monitor);
        var work = monitor.WorkArea;
        // The upper bound never drops below the work area's left edge, so a bar wider than the
        // work area pins to the left instead of letting the clamp fail.
        var x = Math.Clamp(area.Right - size.Width, work.X, Math.Max(work.X, work.Right - size.Width));
        var below = area.Bottom + gap;
        var above = area.Y - gap - size.Height;
        // With a 100-pixel bar, an area ending at 900, a gap of 8 and a work area ending at 1000,
        // it goes below at 908.
        var y = below + size.Height <= work.Bottom
              ? below
              : above >= work.Y ? above
              : Math.Clamp(Math.Min(area.Bottom, work.Bottom) - gap - size.Height, work.Y, Math.Max(work.Y, work.Bottom - size.Height));
        return new RectInt32(x, y, size.Width, size.Height);
    }

    /// <summary>Keeps the window's horizontal centre and its top, but at the chrome's size.</summary>
    public static RectInt32 KeepCentre(Window window, SizeInt32 size)
    {
        var position = window.AppWindow.Position;
        var live = window.AppWindow.Size;
        // Integer halving means an odd width difference leaves the bar one pixel left of true
        // centre.
        return new RectInt32(position.X + (live.Width - size.Width) / 2, position.Y, size.Width, size.Height);
    }

    /// <summary>
    /// Centres the chrome over the area, clamped into the work area; a chrome larger than the work
    /// area pins to its top-left.
    /// </summary>
    public static RectInt32 Over(DesktopRect area, DesktopRect workArea, SizeInt32 size)
    {
        var x = Math.Clamp(area.X + (area.Width - size.Width) / 2, workArea.X, Math.Max(workArea.X, workArea.Right - size.Width));
        var y = Math.Clamp(area.Y + (area.Height - size.Height) / 2, workArea.Y, Math.Max(workArea.Y, workArea.Bottom - size.Height));
        return new RectInt32(x, y, size.Width, size.Height);
    }

    /// <summary>Device pixels in <paramref name="points"/> points on this monitor, at least one.</summary>
    public static int Points(double points, MonitorArea monitor) =>
        Math.Max(1, (int)Math.Round(points * monitor.Dpi / 96.0));
}
