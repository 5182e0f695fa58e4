using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

// A short note beside a capture's crop, with an optional button, that hides
// itself after a moment. A window of its own, so it can still be there when
// the overlay that caused it has been dismissed, and kept out of the capture.
internal sealed class ToastWindow
{
    private const double Gap = 8;
    private static readonly TimeSpan Short = TimeSpan.FromSeconds(1.5);
    private static readonly TimeSpan WithButton = TimeSpan.FromSeconds(4);

    private readonly Window window;
    private readonly TextBlock message;
    private readonly HyperlinkButton action;
    private readonly DispatcherQueueTimer timer;
    private readonly StackPanel content;
    private readonly Action<nint> showing;
    private Action? run;

    public ToastWindow(Action<nint> keepOutOfStills, Action<nint> showing)
    {
        window = new();
        message = new() { MaxWidth = 360, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        action = new();
        this.showing = showing;
        content = new()
        {
            Orientation = Orientation.Horizontal,
            Spacing = 12,
            Padding = new(16, 10, 16, 10),
            Children = { message, action },
        };
        var border = (Border)XamlReader.Load(
            """
            <Border xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
                Background="{ThemeResource AcrylicInAppFillColorDefaultBrush}" />
            """);
        border.Child = content;
        window.Content = border;
        // The button's action runs before the note hides, and a note without one only hides.
        action.Click += (_, _) => { run?.Invoke(); Hide(); };
        WindowSetup.Floating(window, framed: true);
        // Kept out of stills from the start, before it is first shown.
        keepOutOfStills(Handle);
        timer = DispatcherQueue.GetForCurrentThread().CreateTimer();
        // One tick hides the note; each Show starts it again.
        timer.IsRepeating = false;
        timer.Tick += (_, _) => Hide();
    }

    // Below the crop, or above it when it could not fit.
    public void Show(DesktopRect bounds, double scale, ScreenRect crop, string text, string? button = null, Action? onButton = null)
    {
        message.Text = text;
        run = onButton;
        action.Content = button;
        action.Visibility = button is null ? Visibility.Collapsed : Visibility.Visible;
        // Measured with no limit so the note takes its natural size; the message wraps at its own
        // maximum width.
        content.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
        var width = content.DesiredSize.Width;
        var height = content.DesiredSize.Height;
        // The monitor in logical points, the units crop and the measured size are in.
        var screen = new ScreenSize(bounds.Width / scale, bounds.Height / scale);
        // Centred under the crop, then pushed back inside the screen; a note wider than the screen
        // sits at the left edge.
        var x = Math.Clamp(crop.X + (crop.Width - width) / 2, 0, Math.Max(0, screen.Width - width));
        // Example: crop bottom 700, height 40, screen 720 gives 748 > 720, so the note goes above
        // the crop's top instead, or at 0 if that does not fit either.
        var y = crop.Bottom + Gap + height <= screen.Height ? crop.Bottom + Gap : Math.Max(0, crop.Y - Gap - height);
        WindowSetup.Place(window.AppWindow, new(
            bounds.X + (int)Math.Round(x * scale),
            bounds.Y + (int)Math.Round(y * scale),
            (int)Math.Ceiling(width * scale),
            (int)Math.Ceiling(height * scale)));
        showing(Handle);
        window.AppWindow.Show(activateWindow: false);

        // Long enough to take in; with a button on it, long enough to reach
        // the button.
        timer.Interval = button is null ? Short : WithButton;
        timer.Start();
    }

    public void Hide()
    {
        // Stopping here means a hide from the button leaves no tick waiting to hide a later note.
        timer.Stop();
        // Hidden, not closed, so the same window serves the next note.
        window.AppWindow.Hide();
    }

    public void Close()
    {
        timer.Stop();
        window.Close();
    }

    private nint Handle => WindowSetup.Handle(window);
}
