using System.Collections.Generic;
using System.Linq;

namespace ObdaRix.Presentation;

/// <summary>
/// One row of the ProTour list: a glyph tile, a title, a caption, and keycap shortcuts on
/// accelerator rows.
/// </summary>
public sealed class ProTourRow : Observable
{
    public ProTourRow(string glyph, string title, string caption)
    {
        Glyph = glyph;
        Title = title;
        Caption = caption;
        // Starting empty keeps HasKeys false until Show supplies pairs.
        Keys = [];
        Line = "";
    }

    public string Glyph { get; }

    public string Title { get; }
    public string Caption { get; }

    /// <summary>The keycap-and-caption pairs this row shows; empty on rows without shortcuts.</summary>
    public IReadOnlyList<ProTourKey> Keys { get; private set; }

    public string Line { get; private set; }
    public bool HasLine => Line.Length > 0;
    public bool HasKeys => Keys.Count > 0;

    /// <summary>
    /// Adopt this turn's content and raise only what changed.
    /// </summary>
    internal void Show(IReadOnlyList<ProTourKey> keys, string line = "")
    {
        // SequenceEqual on records compares Label and Keys by value, so a fresh list with the same
        // pairs raises nothing; a different order counts as a change.
        if (!keys.SequenceEqual(Keys))
        {
            Keys = keys;
            // HasKeys is derived from Keys, so both names are raised together or the bound
            // visibility would go stale.
            Raise(nameof(Keys), nameof(HasKeys));
        }
        if (line != Line)
        {
            Line = line;
            // HasLine follows Line; an empty string hides the line.
            Raise(nameof(Line), nameof(HasLine));
        }
    }
}

/// <summary>
/// One keycap-and-caption pair on an accelerator row.
/// </summary>
public sealed record ProTourKey(string Label, string Keys)
{
    public bool HasLabel => Label.Length > 0;
}
