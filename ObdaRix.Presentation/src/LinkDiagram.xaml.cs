/*
 * Draws a link whose look is set through Appearance: the line style becomes a dash pattern, the
 * tone selects a visual state by name, and a badge shows a glyph, a progress ring, or both.
 * Setting null stores it but keeps the current look.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace ObdaRix.Presentation;

public sealed partial class LinkDiagram : UserControl
{
    private LinkAppearance appearance;

    public LinkDiagram()
    {
        InitializeComponent();
    }

    public LinkAppearance Appearance
    {
        get => appearance;
        set
        {
            appearance = value;

            if (value is null)
            {
                return;
            }

            // Dash values are multiples of the stroke thickness; any other line value gives an
            // empty array, which is a solid stroke.
            Link.StrokeDashArray = value.Line switch
            {
                LinkLine.Dashed => new DoubleCollection { 3, 2 },
                LinkLine.Dotted => new DoubleCollection { 0.01, 2.5 },
                _ => new DoubleCollection()
            };

            // The tone's name must match a visual state in the XAML, or GoToState returns false
            // and nothing changes.
            VisualStateManager.GoToState(this, value.Tone.ToString(), useTransitions: false);
            Badge.Visibility = value.Badge is not null || value.HasProgress ? Visibility.Visible : Visibility.Collapsed;
            BadgeGlyph.Glyph = value.Badge ?? "";
            BadgeProgress.IsActive = value.HasProgress;
        }
    }
}
