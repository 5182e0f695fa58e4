/*
 * Shared helpers shape buttons into a square, transparent, borderless footprint and attach an
 * accessible name, tooltip and click action.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace ObdaRix.Presentation;

/// <summary>Glyph buttons tuned for the app's lightweight UI.</summary>
internal static class Buttons
{
    public const double CompactSide = 28;
    public const double CompactGlyph = 14;

    /// <summary>
    /// Returns the same button so calls can nest, as in Compact(Glyph(...)); the zero padding here
    /// replaces the padding Glyph set.
    /// </summary>
    public static T Compact<T>(T button) where T : Microsoft.UI.Xaml.Controls.Primitives.ButtonBase
    {
        button.Width = CompactSide;
        button.Height = CompactSide;
        button.Padding = new Thickness(0);
        button.Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent);
        button.BorderThickness = new Thickness(0);
        return button;
    }

    public static Button Glyph(string glyph, string name, string help, Action action, double fontSize)
    {
        // Padding is half the glyph size, so 14 gives 7 on each side, unless Compact later resets
        // it to 0.
        var button = new Button { Content = new FontIcon { Glyph = glyph, FontSize = fontSize }, Padding = new Thickness(fontSize / 2) };
        Label(button, name, help);
        button.Click += (_, _) => action();
        return button;
    }

    /// <summary>
    /// The name is read by accessibility tools and help is shown as the tooltip; callers pass the
    /// same text for both where there is no shortcut.
    /// </summary>
    public static void Label(DependencyObject control, string name, string help)
    {
        AutomationProperties.SetName(control, name);
        ToolTipService.SetToolTip(control, help);
    }
}
