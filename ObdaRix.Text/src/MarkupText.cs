using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The text of the toolbox window markup is drawn with: each tool and
/// colour by name, the size pickers, and Undo and Redo.
/// </summary>
public sealed class MarkupText(TextCatalog text)
{
    /// <summary>
    /// The label of the shapes tool group.
    /// </summary>
    public string Shapes => text.Get("screenshots.toolShapes");

    /// <summary>
    /// The style picker's own label - the label above the stroke/fill icon
    /// buttons.
    /// </summary>
    public string Style => text.Get("screenshots.style");

    /// <summary>The label above the stroke-weight cards.</summary>
    public string Size => text.Get("screenshots.size");
    public string MoreColours => text.Get("screenshots.moreColours");

    // The text style picker's label.
    public string TextStyle => text.Get("screenshots.textStyle");

    // The window's undo and redo buttons.
    public string Undo => text.Get("menu.undo");
    public string Redo => text.Get("menu.redo");

    // The toolbox window's two record controls - video and animation.
    public string RecordVideo => text.Get("screenshots.recordVideo");
    public string RecordGif => text.Get("screenshots.recordGif");

    // A tool's name, the way its button shows it.
    public string ToolName(MarkupTool tool) => text.Get($"screenshots.tool{tool}");

    /// <summary>
    /// A tool's name with the letter that picks it, in the shortcuts wording
    /// (see WithKey).
    /// </summary>
    public string ToolHelp(MarkupTool tool) => WithKey(ToolName(tool), MarkupTools.Letter(tool).ToString());

    /// <summary>
    /// A command's name with the key that triggers it, the two dashed.
    /// </summary>
    public string WithKey(string name, string key) => text.Format("format.dashed", name, key);

    /// <summary>
    /// A colour's name with the digit that picks it - "Blue - 1" - in the
    /// shortcuts wording.
    /// </summary>
    public string SwatchHelp(int index) =>
        WithKey(text.Get($"screenshots.colour{MarkColour.SwatchName(index)}"), (index + 1).ToString());

    /// <summary>
    /// As with ToolName, the key is made from the TextLook member's name, so each member needs its
    /// own "screenshots.text…" entry.
    /// </summary>
    public string LookName(TextLook look) => text.Get($"screenshots.text{look}");
}
