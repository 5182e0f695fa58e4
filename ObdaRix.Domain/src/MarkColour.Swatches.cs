namespace ObdaRix.Domain;

/// <summary>
/// A markup drawing colour, either one of the shelf's swatches or a colour
/// picked custom. The card shows the current colour as an actual paper chip
/// and tints a selected mark's own colour, so the two must agree: every
/// surface paints <see cref="Rgb"/> and reads only the hex or the swatch name
/// off <see cref="Stored"/>.
/// </summary>
public readonly record struct MarkColour
{
    // The pretext-feel shelf: red first, the annotation colour most often used.
    private static readonly (string Name, MarkRgb Rgb)[] Swatches =
    [
        ("red",    new(0xff, 0x3b, 0x30)),
        ("orange", new(0xff, 0x95, 0x00)),
        ("yellow", new(0xff, 0xcc, 0x00)),
        ("green",  new(0x34, 0xc7, 0x59)),
        ("blue",   new(0x00, 0x7a, 0xff)),
        ("purple", new(0xaf, 0x52, 0xde)),
        ("black",  new(0x00, 0x00, 0x00)),
        ("white",  new(0xff, 0xff, 0xff))];

    /// <summary>
    /// Only Swatch and Custom construct, so a non-null SwatchIndex always points into Swatches and
    /// Stored can index it without a bounds check.
    /// </summary>
    private MarkColour(int? swatch, MarkRgb rgb) =>
        (SwatchIndex, Rgb) = (swatch, rgb);

    /// <summary>
    /// The shelf has eight entries; Swatch and SwatchName throw on an index outside 0 to
    /// SwatchCount - 1.
    /// </summary>
    public static int SwatchCount => Swatches.Length;
    public static MarkColour Red => Swatch(0);

    /// <summary>
    /// Which swatch this is, or <c>null</c> for a custom colour. Selected
    /// state is swatch identity, not RGB identity, so picking a swatch's own
    /// RGB still selects that swatch (the macOS rule).
    /// </summary>
    public int? SwatchIndex { get; }

    /// <summary>The colour itself, one representation for picker, card and core.</summary>
    public MarkRgb Rgb { get; }

    /// <summary>The round-trip string: the swatch name (never a hex) or <c>#rrggbb</c>.</summary>
    public string Stored => SwatchIndex is { } index ? Swatches[index].Name : Rgb.Hex;

    /// <summary>
    /// Black at half when light (white at seventy when dark), the pencil
    /// marker's rule on every surface.
    /// </summary>
    public MarkContrast Contrast => Rgb.Luminance < 0.5 ? Light : Dark;

    /// <summary>
    /// Dark colours (luminance under 0.5) get white at 0.7 contrast, light ones black at 0.5; a
    /// colour at exactly 0.5 counts as light.
    /// </summary>
    private static readonly MarkContrast Light = new(new MarkRgb(0xff, 0xff, 0xff), 0.7);
    private static readonly MarkContrast Dark = new(new MarkRgb(0x00, 0x00, 0x00), 0.5);

    /// <summary>
    /// No range check here: an index past the shelf throws IndexOutOfRangeException from the array.
    /// </summary>
    public static MarkColour Swatch(int index) => new(index, Swatches[index].Rgb);
    /// <summary>
    /// A custom colour keeps a null index even when its RGB equals a swatch's, so it never shows
    /// that swatch as selected.
    /// </summary>
    public static MarkColour Custom(MarkRgb rgb) => new(null, rgb);

    /// <summary>
    /// Restores the shelf from a stored settings string: a swatch name, a hex,
    /// or red as the first-run default.
    /// </summary>
    public static MarkColour Parse(string? stored)
    {
        // The name match is exact and case-sensitive, so "Red" misses the swatch and falls through
        // to the hex parse.
        var index = Array.FindIndex(Swatches, swatch => swatch.Name == stored);

        // Null, an unknown name or an unparsable hex all restore red rather than failing.
        return index >= 0
            ? Swatch(index)
            : stored is { } hex && MarkRgb.ParseHex(hex) is { } rgb ? Custom(rgb) : Red;
    }

    /// <summary>
    /// The name VoiceOver speaks for a swatch button, the platforms' wording:
    /// capitalised colour names and nothing for a custom colour's well.
    /// </summary>
    public static string SwatchName(int index) =>
        System.Globalization.CultureInfo.InvariantCulture.TextInfo
            .ToTitleCase(Swatches[index].Name);
}
