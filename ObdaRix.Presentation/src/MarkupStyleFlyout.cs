/*
 * Builds a flyout that edits the canvas's current mark style with three sets of controls: swatch
 * buttons with a hidden custom colour picker, a stroke size slider with a two-line preview, and a
 * text look chooser. Every change copies canvas.MarkStyle with one field replaced and passes it to
 * canvas.ApplyStyle. Show reloads all controls from the canvas style on opening and after each
 * swatch click. While it runs, the showing flag keeps the controls' own change events from
 * applying anything. The slider value is taken on release, on key up, on a swatch click or on
 * close; the picker colour is taken only on close.
 */
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Domain;
using ObdaRix.Text;
using Windows.UI;
using Windows.UI.Text;
using Grid = Microsoft.UI.Xaml.Controls.Grid;

namespace ObdaRix.Presentation;

/// <summary>
/// <para>
/// The active style's controls:
/// palette + custom picker, size + live preview, text look gallery in enum order.
/// </para>
/// <para>
/// Applying a colour, size or look hands the changed canvas style to the canvas.
/// </para>
/// </summary>
internal sealed class MarkupStyleFlyout : Flyout
{
    private const double PreviewLength = 24;

    private readonly MarkupCanvas canvas;
    /// <summary>
    /// One ring per swatch, each filled by Swatch in the constructor loop; Show dereferences every
    /// entry, so all must exist before the flyout opens.
    /// </summary>
    private readonly Microsoft.UI.Xaml.Controls.Border?[] rings = new Microsoft.UI.Xaml.Controls.Border[MarkColour.SwatchCount];
    private readonly ColorPicker picker = new() { IsAlphaEnabled = false, IsMoreButtonVisible = false, Visibility = Visibility.Collapsed };
    private readonly Slider size;
    private readonly Line sizePreview = PreviewLine();
    private readonly Line sizePreviewEdge = PreviewLine();
    private readonly RadioButtons looks;
    /// <summary>
    /// True while Show writes the controls, so the looks handler and TakeSize do not echo the
    /// refreshed values back as a new style.
    /// </summary>
    private bool showing;

    public MarkupStyleFlyout(MarkupCanvas canvas, MarkupText text)
    {
        this.canvas = canvas;

        // Four columns, two rows of swatches.
        Grid palette = new() { ColumnSpacing = 6, RowSpacing = 6 };

        for (int column = 0; column < 4; column++)
        {
            palette.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        }

        palette.RowDefinitions.Add(new RowDefinition());
        palette.RowDefinitions.Add(new RowDefinition());

        // Swatches are placed row by row: index 5 lands in column 1, row 1.
        for (int index = 0; index < rings.Length; index++)
        {
            Button swatch = Swatch(index, text);
            Grid.SetColumn(swatch, index % 4);
            Grid.SetRow(swatch, index / 4);
            palette.Children.Add(swatch);
        }

        HyperlinkButton more = new()
        {
            Content = text.MoreColours,
            Padding = new Microsoft.UI.Xaml.Thickness(0),
        };
        // This only reveals the picker; its colour is applied by TakePickedColour when the flyout
        // closes.
        more.Click += (_, _) => picker.Visibility = Visibility.Visible;

        size = new Slider { Minimum = 1, Maximum = 10, StepFrequency = 1, Width = 148, VerticalAlignment = VerticalAlignment.Center };
        size.Header = text.Size;
        AutomationProperties.SetName(size, text.Size);
        // ValueChanged fires on every drag step, so it only redraws the preview; the style changes
        // in TakeSize.
        size.ValueChanged += (_, args) => ShowSize(args.NewValue);

        // Take the size when the slider is let go: on pointer capture loss or on key up.
        size.AddHandler(UIElement.PointerCaptureLostEvent, new PointerEventHandler((_, _) => TakeSize()), true);
        size.KeyUp += (_, _) => TakeSize();

        StackPanel sizeSection = new() { Orientation = Orientation.Horizontal, Spacing = 12 };
        sizeSection.Children.Add(size);
        // The edge line is added first so it draws beneath the ink line.
        sizeSection.Children.Add(new Grid { Width = 34, Height = 32, VerticalAlignment = VerticalAlignment.Bottom, Children = { sizePreviewEdge, sizePreview } });

        looks = new RadioButtons { MaxColumns = 3 };
        looks.Header = text.TextStyle;

        // Items follow enum order, so an item's index is cast straight to TextLook in the handler
        // below and set from it in Show.
        foreach (TextLook look in Enum.GetValues<TextLook>())
        {
            looks.Items.Add(text.LookName(look));
        }

        looks.SelectionChanged += (_, _) =>
        {
            // SelectedIndex is -1 when nothing is selected, which must not be cast to a look.
            if (!showing && looks.SelectedIndex >= 0)
            {
                canvas.ApplyStyle(canvas.MarkStyle with { TextLook = (TextLook)looks.SelectedIndex });
            }
        };

        StackPanel box = new() { Spacing = 12 };
        box.Children.Add(palette);
        box.Children.Add(more);
        box.Children.Add(picker);
        box.Children.Add(sizeSection);
        box.Children.Add(looks);
        Content = box;

        Opening += (_, _) => Show();
        // Closing commits any slider value not yet taken and, if the picker is open, its colour.
        Closed += (_, _) => { TakeSize(); TakePickedColour(); };
    }

    // The accent ring marks the active palette swatch.
    private Button Swatch(int index, MarkupText text)
    {
        MarkColour colour = MarkColour.Swatch(index);

        rings[index] = new Microsoft.UI.Xaml.Controls.Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new CornerRadius(14),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(2),
            Padding = new Microsoft.UI.Xaml.Thickness(2),
            Child = new Ellipse { Fill = new SolidColorBrush(MarkRenderer.ColourOf(colour.Rgb, 1)), Stroke = (Brush)Microsoft.UI.Xaml.Application.Current.Resources["ControlStrokeColorDefaultBrush"], StrokeThickness = 1 },
        };

        Button button = new()
        {
            Content = rings[index],
            Padding = new Microsoft.UI.Xaml.Thickness(0),
            BorderThickness = new Microsoft.UI.Xaml.Thickness(0),
            Background = new SolidColorBrush(Microsoft.UI.Colors.Transparent),
        };

        // A coloured ellipse names no colour: the swatch help says which.
        AutomationProperties.SetName(button, text.SwatchHelp(index));
        ToolTipService.SetToolTip(button, text.SwatchHelp(index));

        button.Click += (_, _) =>
        {
            // Show below reloads the slider from canvas.MarkStyle, so a slider value that has not
            // been taken yet would otherwise be overwritten.
            TakeSize();
            canvas.ApplyStyle(canvas.MarkStyle with { Colour = colour });
            // Refreshes the rings, picker and preview from the style just applied.
            Show();
        };

        return button;
    }

    // Refresh the controls from the current canvas style; the looks show only for text.
    private void Show()
    {
        showing = true;
        MarkupStyle style = canvas.MarkStyle;

        for (int index = 0; index < rings.Length; index++)
        {
            Microsoft.UI.Xaml.Controls.Border? ring = rings[index];
            // Only the swatch whose index matches the style colour's SwatchIndex gets the accent
            // brush; a null SwatchIndex matches none, so no ring is marked.
            ring!.BorderBrush = style.Colour.SwatchIndex == index
                ? (Brush)Microsoft.UI.Xaml.Application.Current.Resources["AccentFillColorDefaultBrush"]
                : null;
        }

        picker.Color = MarkRenderer.ColourOf(style.Colour.Rgb, 1);
        // A colour with no swatch index keeps the picker open on that colour; a swatch colour
        // hides it.
        picker.Visibility = style.Colour.SwatchIndex is null ? Visibility.Visible : Visibility.Collapsed;
        size.Value = style.Size.Stroke;
        ShowSize(style.Size.Stroke);
        sizePreview.Stroke = new SolidColorBrush(MarkRenderer.ColourOf(style.Colour.Rgb, 1));
        // The edge is drawn in the colour's contrast colour at its own opacity, beneath the ink.
        sizePreviewEdge.Stroke = new SolidColorBrush(MarkRenderer.ColourOf(style.Colour.Contrast.Colour, style.Colour.Contrast.Opacity));

        looks.SelectedIndex = (int)style.TextLook;
        // Looks are offered only when the text tool is active or the selected mark is text.
        looks.Visibility = canvas.Tool == MarkupTool.Text || canvas.Selected?.Kind == MarkupTool.Text
            ? Visibility.Visible : Visibility.Collapsed;
        showing = false;
    }

    // The preview's two lines: ink on top of its contrast edge.
    private static Line PreviewLine() => new()
    {
        X1 = 5,
        X2 = 5 + PreviewLength,
        Y1 = 5,
        Y2 = 5,
        StrokeStartLineCap = PenLineCap.Round,
        StrokeEndLineCap = PenLineCap.Round,
        VerticalAlignment = VerticalAlignment.Center,
    };

    // Live: the thickness and the contrast edge follow the slider.
    private void ShowSize(double stroke)
    {
        sizePreview.StrokeThickness = stroke;
        // The edge is two pixels thicker, leaving a one-pixel rim on each side: stroke 4 draws ink
        // 4 over edge 6.
        sizePreviewEdge.StrokeThickness = stroke + 2;
    }

    // Nothing is applied while the flyout is loading its own controls.
    private void TakeSize()
    {
        MarkSize value = new(size.Value);

        // Comparing with the current size makes a release or key up without a move apply nothing.
        if (!showing && value != canvas.MarkStyle.Size)
        {
            canvas.ApplyStyle(canvas.MarkStyle with { Size = value });
        }
    }

    // Only a visible picker's colour is taken.
    private void TakePickedColour()
    {
        if (picker.Visibility != Visibility.Visible)
        {
            return;
        }

        // Alpha is disabled on the picker, so only the red, green and blue channels are read.
        MarkRgb value = new(picker.Color.R, picker.Color.G, picker.Color.B);

        // An unchanged picker applies nothing; a changed one becomes a custom colour.
        if (value != canvas.MarkStyle.Colour.Rgb)
        {
            canvas.ApplyStyle(canvas.MarkStyle with { Colour = MarkColour.Custom(value) });
        }
    }
}
