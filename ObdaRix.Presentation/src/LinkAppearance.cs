using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// How one Windows computer's connection to another computer is drawn: the shape of the
/// line, its tone, a small symbol beside it, and whether it carries a busy bar.
/// </summary>
/// <param name="Line">The shape of the line - the colour is the view's, with the tone below.</param>
/// <param name="Tone">How much the line asks of whoever reads it.</param>
/// <param name="Badge">A <b>Segoe Fluent Icons</b> glyph beside the line, or none.</param>
/// <param name="HasProgress">Whether the line carries a busy bar.</param>
public sealed record LinkAppearance(LinkLine Line, LinkTone Tone, string? Badge = null, bool HasProgress = false)
{
    /// <summary>There is no connection.</summary>
    public static readonly LinkAppearance NotConnected = new(LinkLine.Dashed, LinkTone.Neutral);

    /// <summary>A connection is being made.</summary>
    public static readonly LinkAppearance Connecting = new(LinkLine.Dashed, LinkTone.Neutral, HasProgress: true);

    /// <summary>The computer is being measured.</summary>
    public static readonly LinkAppearance Measuring = new(LinkLine.Dotted, LinkTone.Active);

    /// <summary>Something stands in the way of the connection.</summary>
    public static readonly LinkAppearance Problem = new(LinkLine.Dashed, LinkTone.Warning, "\uE7BA");

    /// <summary>
    /// How the line is drawn for a kind of link: each kind has its own symbol; one is drawn
    /// solid and positive, the others dotted and neutral.
    /// </summary>
    public static LinkAppearance Of(LinkKind link) => link switch
    {
        LinkKind.Thunderbolt => new LinkAppearance(LinkLine.Solid, LinkTone.Positive, "\uE945"),
        LinkKind.Wifi => new LinkAppearance(LinkLine.Dotted, LinkTone.Neutral, "\uE701"),
        LinkKind.Ethernet => new LinkAppearance(LinkLine.Dotted, LinkTone.Neutral, "\uE839"),
        LinkKind.UsbNetwork or LinkKind.DeviceCable => new LinkAppearance(LinkLine.Dotted, LinkTone.Neutral, "\uE88E"),
        _ => new LinkAppearance(LinkLine.Dotted, LinkTone.Neutral, "\uE774"),
    };
}
