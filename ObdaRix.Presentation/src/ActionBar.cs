/*
 * Builds a compact horizontal toolbar of glyph buttons and one accented text button. Each click
 * passes a fixed CaptureCommand to the run delegate that the caller supplies. The timer button
 * opens the given flyout instead of running a command. The copy-text button and its icon are kept
 * in fields, so IsRecognizing can swap the icon for a progress ring and back.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>The actions a captured frame is finished with.</summary>
internal sealed class ActionBar : UserControl
{
    private readonly Button copyText;
    private readonly FontIcon copyTextIcon;
    private readonly ProgressRing recognizing;

    public ActionBar(ScreenshotsText text, Action<CaptureCommand> run, TimerFlyout timer)
    {
        // Created hidden and inactive; only IsRecognizing makes it visible, and only as the
        // copy-text button's content.
        recognizing = new ProgressRing { Width = 14, Height = 14, IsActive = false, Visibility = Microsoft.UI.Xaml.Visibility.Collapsed };
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        var row = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 2 };
        row.Children.Add(Action("\uE711", text.Close, text.HelpWithKey(text.Close, "Esc"), CaptureCommand.Close));
        row.Children.Add(Action("\uE74E", text.Save, text.HelpWithKey(text.Save, "Ctrl+S"), CaptureCommand.Save));
        copyText = Action("\uE8D2", text.CopyText, text.HelpWithKey(text.CopyText, "Ctrl+Shift+C"), CaptureCommand.CopyText);
        // The cast holds because Action builds its content through Buttons.Glyph as a FontIcon;
        // keeping the icon lets IsRecognizing put it back after the ring.
        copyTextIcon = (FontIcon)copyText.Content;
        row.Children.Add(copyText);
        row.Children.Add(Action("\uE718", text.Pin, text.Pin, CaptureCommand.Pin));
        row.Children.Add(Action("\uE72D", text.Share, text.Share, CaptureCommand.Share));
        // Built by hand with no Click handler, because Buttons.Glyph always attaches a click
        // action; the Flyout opens the timer on press.
        var wait = new Button { Content = new FontIcon { Glyph = "\uE916", FontSize = Buttons.CompactGlyph }, Flyout = timer };
        Buttons.Compact(wait);
        Buttons.Label(wait, text.Timer, text.Timer);
        row.Children.Add(wait);
        // Its Height equals Buttons.CompactSide, so the text button lines up with the 28-pixel
        // glyph buttons beside it.
        var copy = new Button
        {
            Content = text.Copy,
            Style = (Microsoft.UI.Xaml.Style)Microsoft.UI.Xaml.Application.Current.Resources["AccentButtonStyle"],
            Height = Buttons.CompactSide,
            Padding = new Thickness(12, 0, 12, 0),
            FontSize = 12,
            Margin = new Thickness(2, 0, 0, 0),
        };
        ToolTipService.SetToolTip(copy, text.HelpWithKey(text.Copy, "Ctrl+C"));
        copy.Click += (_, _) => run(CaptureCommand.Copy);
        row.Children.Add(copy);
        Content = new Border
        {
            Background = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["AcrylicInAppFillColorDefaultBrush"],
            BorderBrush = (Microsoft.UI.Xaml.Media.Brush)Microsoft.UI.Xaml.Application.Current.Resources["SurfaceStrokeColorFlyoutBrush"],
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(6),
            Padding = new Thickness(2),
            Child = row,
        };

        // The local function captures run and the given command, so each button's click runs its
        // own command.
        Button Action(string glyph, string name, string help, CaptureCommand command) => Buttons.Compact(Buttons.Glyph(glyph, name, help, () => run(command), Buttons.CompactGlyph));
    }

    /// <summary>While text is recognized, the copy-text button is disabled and shows progress.</summary>
    public bool IsRecognizing
    {
        set
        {
            // Setting true disables the button and shows the spinning ring; setting false restores
            // the saved icon and hides and stops the ring.
            copyText.IsEnabled = !value;
            copyText.Content = value ? recognizing : copyTextIcon;
            recognizing.IsActive = value;
            recognizing.Visibility = value ? Microsoft.UI.Xaml.Visibility.Visible : Microsoft.UI.Xaml.Visibility.Collapsed;
        }
    }
}
