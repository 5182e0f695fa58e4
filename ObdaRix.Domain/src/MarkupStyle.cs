namespace ObdaRix.Domain;

/// <summary>
/// The drawing attributes every markup tool reads: colour, size and the text
/// look. Tools that have none of the three accept the record anyway, so the
/// shelf's one paste routine serves them all — the platforms paste their
/// whole shelf record for the same reason.
/// </summary>
public readonly record struct MarkupStyle(MarkColour Colour, MarkSize Size, TextLook TextLook)
{
    /// <summary>
    /// Red, medium (4) and plain are also what each Parse falls back to, so a blank settings entry
    /// restores this default.
    /// </summary>
    public static MarkupStyle Default => new(MarkColour.Red, MarkSize.Medium, TextLook.Plain);

    /// <summary>Every drawing measurement the style's size implies.</summary>
    public MarkMetrics Metrics => MarkMetrics.Of(Size);

    /// <summary>The lower-cased name every shelf and the wire use for a look.</summary>
    public static string StoredLook(TextLook look) => look.ToString().ToLowerInvariant();

    /// <summary>
    /// Comparison is against the lower-cased enum name; an unknown, null or differently-cased
    /// string yields Plain.
    /// </summary>
    public static TextLook ParseLook(string? stored) =>
        Enum.GetValues<TextLook>().FirstOrDefault(
            look => look.ToString().ToLowerInvariant() == stored,
            TextLook.Plain);
}
