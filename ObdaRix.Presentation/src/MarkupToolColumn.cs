/*
 * Builds the vertical sketching toolbar for a MarkupCanvas and keeps it in step with the canvas.
 * The constructor stacks the tool toggles, one combined shapes button with its menu, a colour well
 * that opens the style flyout, undo and redo, and the two record buttons, with dividers between
 * groups. Clicks never change the buttons directly: they call canvas.SelectTool, StepHistory or
 * RequestRecord. Update is the only place that sets checked states, the shape glyph and tooltip,
 * the well colour and undo/redo enablement, and it runs on each StateChanged and once at the end
 * of the constructor.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
///     The sketching column, in document order: the tools, the shapes button, the current colour
///     swatch (which opens the style flyout), then undo, redo and the two record buttons.
/// </summary>
public sealed class MarkupToolColumn : UserControl
{
    /// <summary>
    /// Gap between the chevron and the bottom-right corner of the shapes button, applied as its
    /// right and bottom margin.
    /// </summary>
    private const double DisclosureInset = 3;
    private const double ShapeGlyphSize  = 12;

    /// <summary>
    /// Update raises the chevron to full opacity only while a shape tool is current, so it is
    /// dimmer otherwise.
    /// </summary>
    private const double IdleDisclosureOpacity = 0.65;

    /// <summary>
    /// Right and bottom margins on the shape glyph, which move it up and left inside the stretched
    /// grid, away from the chevron in the corner.
    /// </summary>
    private const double GlyphLiftX = 6;
    private const double GlyphLiftY = 6;

    private readonly MarkupCanvas canvas;
    private readonly MarkupText    text;
    /// <summary>
    /// Filled by ToolButton. It holds no shape tools, since those share the single shapes toggle.
    /// </summary>
    private readonly Dictionary<MarkupTool, ToggleButton> tools = [];
    private readonly ToggleButton  shapes = new();
    /// <summary>
    /// Update replaces this glyph with the one for canvas.ShapeTool.
    /// </summary>
    private readonly FontIcon      shapeIcon = new() { Glyph = "", FontSize = ShapeGlyphSize };
    private readonly Ellipse       well;

    /// <summary>
    ///     The small chevron in the corner of the shapes button, showing that it opens a menu.
    /// </summary>
    private readonly FontIcon disclosure = new() { Glyph = "\uE70D", FontSize = 8 };

    private readonly Button undo;
    private readonly Button redo;

    internal MarkupToolColumn(MarkupCanvas canvas, MarkupText text)
    {
        this.canvas = canvas;
        this.text   = text;

        // Children are added in on-screen order, top to bottom.
        StackPanel column = new() { Spacing = 0, HorizontalAlignment = HorizontalAlignment.Center };

        foreach (MarkupTool tool in (MarkupTool[])
                                    [
                                        MarkupTool.Select, MarkupTool.Arrow, MarkupTool.Text
                                    ])
        {
            column.Children.Add(ToolButton(tool));
        }

        // The shapes button sits between Text and Pencil and stands in for every shape tool.
        column.Children.Add(ShapesButton());

        foreach (MarkupTool tool in (MarkupTool[])
                                    [
                                        MarkupTool.Pencil, MarkupTool.Highlighter, MarkupTool.Pixelate,
                                        MarkupTool.Steps
                                    ])
        {
            column.Children.Add(ToolButton(tool));
        }

        column.Children.Add(Separator());

        well = new Ellipse { Width = 14, Height = 14, StrokeThickness = 1 };

        well.Stroke = Brush("ControlStrokeColorDefaultBrush");

        // The well is only the face of this button; clicking it opens MarkupStyleFlyout, given the
        // same canvas and text.
        Button swatchButton = new() { Content = well, Flyout = new MarkupStyleFlyout(canvas, text) };
        column.Children.Add(Labelled(swatchButton, text.Style, text.Style));
        column.Children.Add(Separator());

        // Undo and redo both call canvas.StepHistory, differing only in its flag: false here and
        // true for redo.
        undo = Labelled(new Button { Content = Glyph("\uE7A7") },
                        text.Undo, text.WithKey(text.Undo, "Ctrl+Z"));

        undo.Click += (_, _) => canvas.StepHistory(false);

        redo = Labelled(new Button { Content = Glyph("\uE7A6") },
                        text.Redo, text.WithKey(text.Redo, "Ctrl+Y"));

        redo.Click += (_, _) => canvas.StepHistory(true);

        column.Children.Add(undo);
        column.Children.Add(redo);

        column.Children.Add(Separator());
        column.Children.Add(RecordButton(Glyph("\uE714"), text.RecordVideo, MarkupRecordRequest.Video));
        // RecordButton takes any UIElement as its face, so the GIF button uses a text label in
        // place of a glyph.
        column.Children.Add(RecordButton(new TextBlock
            { Text = "GIF", FontSize = 10, FontWeight = Microsoft.UI.Text.FontWeights.SemiBold },
                                         text.RecordGif, MarkupRecordRequest.Gif));

        Content = new Border
        {
            Background      = Brush("AcrylicInAppFillColorDefaultBrush"),
            BorderBrush     = Brush("SurfaceStrokeColorFlyoutBrush"),
            BorderThickness = new Thickness(1),
            CornerRadius    = new CornerRadius(6),
            Padding         = new Thickness(2),
            Child           = column
        };

        canvas.StateChanged += Update;
        // The direct call gives the buttons their first state. It must come after undo, redo and
        // well are assigned, because Update reads all three.
        Update();
    }

    private void Update()
    {
        foreach ((MarkupTool tool, ToggleButton button) in tools)
        {
            // When canvas.Tool is a shape, none of these toggles match, and the shapes toggle is
            // checked instead.
            button.IsChecked = canvas.Tool == tool;
        }

        bool choosingShape = MarkupTools.IsShape(canvas.Tool);

        shapes.IsChecked   = choosingShape;
        disclosure.Opacity = choosingShape ? 1 : IdleDisclosureOpacity;

        // The glyph and tooltip follow canvas.ShapeTool even while another tool is active, so the
        // button shows which shape a press will select.
        shapeIcon.Glyph = ToolGlyph(canvas.ShapeTool);
        ToolTipService.SetToolTip(shapes, text.ToolHelp(canvas.ShapeTool));

        // Builds a new brush on each update from the style colour's Rgb value through
        // MarkRenderer.ColourOf.
        well.Fill = new SolidColorBrush(MarkRenderer.ColourOf(canvas.MarkStyle.Colour.Rgb, 1));

        undo.IsEnabled = canvas.CanUndo;
        redo.IsEnabled = canvas.CanRedo;
    }

    /// <summary>
    ///     A tool's toggle button. The step tool shows a small numbered circle in place of a glyph.
    /// </summary>
    private ToggleButton ToolButton(MarkupTool tool)
    {
        // Steps gets a 14 by 14 circle, because a corner radius of 7 is half the side, holding the
        // digit "1". Every other tool gets its glyph from ToolGlyph.
        FrameworkElement face = tool == MarkupTool.Steps
                                    ? new Border
                                    {
                                        Width           = 14,
                                        Height          = 14,
                                        CornerRadius    = new CornerRadius(7),
                                        BorderThickness = new Thickness(1.25),
                                        BorderBrush = Brush("TextFillColorPrimaryBrush"),
                                        Child = new TextBlock
                                        {
                                            Text                = "1",
                                            FontSize            = 9,
                                            FontWeight          = Microsoft.UI.Text.FontWeights.SemiBold,
                                            HorizontalAlignment = HorizontalAlignment.Center,
                                            VerticalAlignment   = VerticalAlignment.Center
                                        }
                                    }
                                    : Glyph(ToolGlyph(tool));

        ToggleButton button = Labelled(new ToggleButton { Content = face }, text.ToolName(tool),
                                       text.ToolHelp(tool));

        button.Click += (_, _) => Choose(tool);
        // Indexer assignment, so building a second button for the same tool would replace the
        // first one in the map that Update walks.
        tools[tool]  =  button;

        return button;
    }

    /// <summary>
    ///     The shapes as one button, showing the current shape's glyph and, in the corner, a
    ///     chevron pointing at the menu of shapes.
    /// </summary>
    private ToggleButton ShapesButton()
    {
        MenuFlyout menu = new();

        // Each shape becomes a menu item with its name, glyph and MarkupTools.Letter shown as
        // accelerator text. That text is only displayed, because no KeyboardAccelerator is
        // attached here.
        foreach (MarkupTool shape in MarkupTools.Shapes)
        {
            MenuFlyoutItem item = new()
            {
                Text = text.ToolName(shape),

                Icon = new FontIcon { Glyph = ToolGlyph(shape) },

                KeyboardAcceleratorTextOverride = MarkupTools.Letter(shape).ToString()
            };

            item.Click += (_, _) => Choose(shape);
            menu.Items.Add(item);
        }

        shapeIcon.Margin = new Thickness(0, 0, GlyphLiftX, GlyphLiftY);

        // Stretching makes the grid fill the whole button, so the chevron's right and bottom
        // alignment puts it in the button's corner.
        shapes.HorizontalContentAlignment = HorizontalAlignment.Stretch;
        shapes.VerticalContentAlignment   = VerticalAlignment.Stretch;

        Buttons.Compact(shapes);
        AutomationProperties.SetName(shapes, text.Shapes);

        shapes.Click += (_, _) =>
        {
            // Pressing it from another tool goes to the last shape; pressing it on a shape opens
            // the choice.
            if (MarkupTools.IsShape(canvas.Tool))
            {
                // A ToggleButton flips its own IsChecked on click, so pressing it while already
                // checked would uncheck it. Update restores the check before the menu opens.
                Update();
                menu.ShowAt(shapes);
            }
            else
            {
                // From any non-shape tool, a press selects canvas.ShapeTool instead of opening the
                // menu.
                Choose(canvas.ShapeTool);
            }
        };

        disclosure.HorizontalAlignment = HorizontalAlignment.Right;
        disclosure.VerticalAlignment   = VerticalAlignment.Bottom;

        disclosure.Margin = new Thickness(0, 0, DisclosureInset, DisclosureInset);

        // Both children share the grid's single cell and overlap. Only their alignments and
        // margins keep them apart.
        shapes.Content = new Grid { Children = { shapeIcon, disclosure } };

        return shapes;
    }

    /// <summary>
    ///     A button that asks the canvas to start a recording of the given kind.
    /// </summary>
    private Button RecordButton(UIElement     icon, string name,
                                MarkupRecordRequest request)
    {
        // The name serves as both the label and the help text, whereas tool buttons get separate
        // help from text.ToolHelp.
        Button button = Labelled(new Button { Content = icon }, name, name);
        button.Click += (_, _) => canvas.RequestRecord(request);

        return button;
    }

    private void Choose(MarkupTool tool)
    {
        // Check states are not touched here. They change only when Update runs.
        canvas.SelectTool(tool);
    }

    /// <summary>Makes a button compact and gives it its name and help text.</summary>
    private static T Labelled<T>(T button, string name, string help) where T : ButtonBase
    {
        Buttons.Compact(button);
        ObdaRix.Presentation.Buttons.Label(button, name, help);

        return button;
    }

    private static FontIcon Glyph(string glyph)
    {
        return new FontIcon { Glyph = glyph, FontSize = 14 };
    }

    private static Rectangle Separator()
    {
        // Only the height is fixed. The width stretches with the column, less the 4-pixel side
        // margins.
        Rectangle line = new() { Height = 1, Margin = new Thickness(4, 2, 4, 2) };

        line.Fill = Brush("DividerStrokeColorDefaultBrush");

        return line;
    }

    private static Brush Brush(string key)
    {
        // Each call looks the key up in Application.Current.Resources and casts the result to
        // Brush.
        return (Brush)Microsoft.UI.Xaml.Application.Current.Resources[key];
    }

    private static string ToolGlyph(MarkupTool tool)
    {
        // Rectangle, Oval and Line are the only shapes listed here. Any other tool not named, such
        // as Pixelate, gets the default glyph. Steps never reaches this method from ToolButton
        // because it draws its own face.
        return tool switch
        {
            MarkupTool.Select => "\uE7C9",
            MarkupTool.Arrow => "\uE72A",
            MarkupTool.Text => "\uE8D2",
            MarkupTool.Rectangle => "\uE739",
            MarkupTool.Oval => "\uEA3A",
            MarkupTool.Line => "\uE738",
            MarkupTool.Pencil => "\uE70F",
            MarkupTool.Highlighter => "\uE7E6",
            _ => "\uE80A"
        };
    }
}
