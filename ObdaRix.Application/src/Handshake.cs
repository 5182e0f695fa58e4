/*
 * Translates between the computer's domain model and the wire messages it swaps with a display
 * during the handshake and later stream setup. Outgoing, it builds the computer's greeting, the
 * quality restrictions and notes, and each stream announcement, turning enums into fixed string
 * tokens. Incoming, it checks a display greeting and reduces it to display facts: a negotiated
 * link, panel and surface sizes, the usable formats and tile offer, and the features both sides
 * offer. Later panel or surface change messages are folded into existing facts with the same
 * helpers. Every wire size goes through Clamped before it reaches a domain size.
 */
using System.Linq;
using ObdaRix.Domain;
using ObdaRix.Wire;
using QualityNote = ObdaRix.Domain.QualityNote;
using QualityLevel = ObdaRix.Domain.QualityLevel;
using PixelLayout = ObdaRix.Domain.PixelLayout;
using QualityRestriction = ObdaRix.Domain.QualityRestriction;
using WireSurface = ObdaRix.Wire.Surface;

namespace ObdaRix.Application;

/// <summary>What greeting fields mean: the link classes' tokens, the quality levels' and restrictions', and the
/// handshake's versions. The link is the negotiated <see cref="LinkChoicePolicy.AgreedKind"/>.</summary>
internal static class Handshake
{
    /// <summary>
    /// This side speaks version 3 and accepts peers whose version is at least 1. For example, a
    /// peer sending version 5 with oldest 4 gets ThisComputer from Incompatibility because 4 &gt;
    /// 3, and a peer sending version 0 gets Peer.
    /// </summary>
    public const long ProtocolVersion = 3;
    public const long OldestProtocolVersion = 1;

    /// <summary>
    /// The installation goes out in the hyphenated "D" Guid form, the one Facts reads back with
    /// Guid.TryParse. DisplaySetup is true or null, never false, and IdentityKey is null when the
    /// computer has no key.
    /// </summary>
    public static ComputerGreeting Greeting(ComputerIdentity computer, LinkKind link, IReadOnlyList<string> offers, bool inSetup = false) =>
        new(
            Installation: computer.Installation.Value.ToString("D"), Name: computer.Name,
            SystemVersion: computer.SystemVersion, AppVersion: computer.AppVersion, Build: computer.Build,
            Protocol: ProtocolVersion, OldestProtocol: OldestProtocolVersion,
            LinkClass: LinkToken(link), OfferedFeatures: offers.ToArray(),
            DisplaySetup: inSetup ? true : null, OperatingSystem: "windows",
            IdentityKey: computer.IdentityKey?.ToBase64());

    /// <summary>Whether the peer's protocol floor can still talk to us: it ended above our version — it moved on
    /// (<c>MovedOn</c>) — or it reached back below our oldest — we moved on (<c>WeMovedOn</c>). Null means compatible.</summary>
    public static UpdateRequirement? Incompatibility(long peerVersion, long peerOldest) =>
        peerOldest > ProtocolVersion ? UpdateRequirement.ThisComputer
        : peerVersion < OldestProtocolVersion ? UpdateRequirement.Peer
        : null;

    /// <summary>
    /// Looks the kind up in LinkTokens; a kind missing from that table makes First throw rather
    /// than yield a token.
    /// </summary>
    public static string LinkToken(LinkKind link) => LinkTokens.First(entry => entry.Link == link).Token;

    /// <summary>
    /// Any token not in LinkTokens, including one from a newer peer, maps to LinkKind.Unknown, the
    /// same kind the "unknown" token gives.
    /// </summary>
    public static LinkKind Link(string token) =>
        LinkTokens.Where(entry => entry.Token == token).Select(entry => entry.Link).FirstOrDefault(LinkKind.Unknown);

    public static DisplayFacts? Facts(DisplayGreeting greeting, LinkKind localLink, IReadOnlyList<string> offers)
    {
        // A greeting without a parseable installation Guid, a panel or a surface yields null, so
        // callers must treat null as an unusable greeting.
        if (!Guid.TryParse(greeting.Installation, out var installation)
            || greeting.Panel is not { } panel || greeting.Surface is not { } surface)
        {
            return null;
        }
        // Missing format lists count as empty, and each Shares flag and tool bit is set only for a
        // feature named in both offer lists.
        return new(
            new InstallationId(installation), greeting.Name, LinkChoicePolicy.AgreedKind(localLink, Link(greeting.LinkClass)),
            Panel(panel, surface), Formats(greeting.Formats ?? []), Tiles(greeting.Formats ?? []),
            SharesSound: Shares(greeting, offers, "sound"), SharesCamera: Shares(greeting, offers, "camera"),
            SharesTouch: Shares(greeting, offers, "touch"), SharesKeyboardMouse: Shares(greeting, offers, "keyboardMouse"),
            SharesPower: Shares(greeting, offers, "power"), SharesSecureScreen: Shares(greeting, offers, "secureScreen"),
            Tools: (Shares(greeting, offers, "pictureInPicture") ? DisplayTools.PictureInPicture : DisplayTools.None)
                | (Shares(greeting, offers, "desktopControl") ? DisplayTools.DesktopControl : DisplayTools.None)
                | (Shares(greeting, offers, "files") ? DisplayTools.Files : DisplayTools.None),
            DeviceKind: greeting.DeviceKind,
            Version: new DisplayAppVersion(greeting.AppVersion, greeting.Build), Model: greeting.Model,
            ModelIdentifier: greeting.ModelIdentifier, SystemVersion: greeting.SystemVersion);
    }

    /// <summary>What the intersection carries: a name either peer doesn't offer drops out.</summary>
    private static bool Shares(DisplayGreeting greeting, IReadOnlyList<string> offers, string feature) =>
        offers.Contains(feature) && (greeting.OfferedFeatures ?? []).Contains(feature);

    /// <summary>Apply the display's change only: the panel, its formats and its tiles.</summary>
    public static DisplayFacts Changed(DisplayFacts facts, PanelChanged change) =>
        facts with { Panel = Panel(change.Panel, change.Surface), Formats = Formats(change.Formats), Tiles = Tiles(change.Formats) };

    /// <summary>A self-change: the surface only.</summary>
    public static DisplayFacts Changed(DisplayFacts facts, SurfaceChanged change) => facts with { Panel = WithSurface(facts.Panel, change.Surface) };

    public static DisplayPanel Panel(Panel panel, WireSurface surface)
    {
        // Clamped turns negative wire values into 0. ScaleThousandths is divided by 1000, so 2000
        // gives a scale of 2.0.
        var value = new DisplayPanel
        {
            NativePixelSize = new PixelSize(Clamped(panel.PixelWidth), Clamped(panel.PixelHeight)),
            SurfacePixelSize = PixelSize.Zero, SurfaceSize = PointSize.Zero, // overwritten by WithSurface below
            DesktopSize = new PointSize(Clamped(panel.PointWidth), Clamped(panel.PointHeight)),
            NotchPixelHeight = Clamped(panel.NotchPixelHeight),
            Scale = new BackingScale(panel.ScaleThousandths / 1000.0), IsNativeModeActive = panel.NativeModeActive,
            RefreshRate = new RefreshRate(Clamped(panel.RefreshRate))
        };
        // The physical size is kept only when both millimetre values are present; one alone gives
        // null.
        value = value with { PhysicalSize = panel is { WidthMillimetres: { } w, HeightMillimetres: { } h }
            ? new PhysicalSize(w, h) : null };
        return WithSurface(value, surface);
    }

    /// <summary>
    /// Like LinkToken, this throws for a level with no entry in QualityTokens.
    /// </summary>
    public static string QualityToken(QualityLevel level) => QualityTokens.First(entry => entry.Level == level).Token;

    /// <summary>
    /// The cast to a nullable level makes an unknown token give null instead of the default enum
    /// value.
    /// </summary>
    public static QualityLevel? Quality(string token) =>
        QualityTokens.Where(entry => entry.Token == token).Select(entry => (QualityLevel?)entry.Level).FirstOrDefault();

    /// <summary>
    /// Walks every quality level and keeps only those with a restriction, so an all-available
    /// quality yields null rather than an empty array.
    /// </summary>
    public static LevelRestriction[]? Restrictions(ResolvedQuality quality) =>
        NullIfEmpty(QualityLevels.All.Select(level => (level, restriction: quality.Availability(level).Restriction))
            .Where(pair => pair.restriction is not null)
            .Select(pair => new LevelRestriction(QualityToken(pair.level), RestrictionToken(pair.restriction!.Value))));

    /// <summary>
    /// Only the LinkMeasuredSlower note goes on the wire; levels with any other note produce
    /// nothing here.
    /// </summary>
    public static LevelNote[]? Notes(ResolvedQuality quality) =>
        NullIfEmpty(QualityLevels.All.Where(level => quality.Note(level) == QualityNote.LinkMeasuredSlower)
            .Select(level => new LevelNote(QualityToken(level), "linkMeasuredSlower")));

    /// <summary>
    /// Any layout other than Bgra is announced as "nv12VideoRange". The colour description is
    /// fixed, and the tile layout is left null when tiling is off.
    /// </summary>
    public static StreamAnnouncement Announcement(StreamProfile profile, uint generation, QualityLevel level) =>
        new(
            generation, CodecToken(profile.Codec),
            profile.Layout == PixelLayout.Bgra ? "bgra" : "nv12VideoRange",
            profile.Size.Width, profile.Size.Height,
            new ObdaRix.Wire.Colour("bt709", "srgb", "bt709", "left"),
            QualityToken(level),
            profile.FrameRateCap?.FramesPerSecond, profile.BitRate?.BitsPerSecond,
            1, 1,
            profile.Tiles == TileMode.None ? null : TileLayout(profile.CaptureSize, profile.Tiles));

    private static ObdaRix.Wire.TileLayout TileLayout(PixelSize raster, TileMode mode)
    {
        // The column and row counts come from TileOffer.Grid for the full capture raster, not the
        // scaled stream size.
        var (columns, rows) = TileOffer.Grid(raster);
        // Tiles are 64 pixels and lz4-compressed, the only values Tiles accepts from a display.
        // The first flag holds for OverlaySkip and Whole, and the second for every mode except
        // Whole.
        return new ObdaRix.Wire.TileLayout(
            64, columns, rows, raster.Width, raster.Height, "lz4",
            mode is TileMode.OverlaySkip or TileMode.Whole, mode != TileMode.Whole);
    }

    private static DisplayPanel WithSurface(DisplayPanel panel, WireSurface surface)
    {
        // Rebuilds only the surface fields, which lets a surface change reuse the panel already
        // held in the facts.
        var value = panel with
        {
            SurfacePixelSize = new PixelSize(Clamped(surface.PixelWidth), Clamped(surface.PixelHeight)),
            SurfaceSize = new PointSize(Clamped(surface.PointWidth), Clamped(surface.PointHeight))
        };
        // The backing size needs both dimensions, and a surface without them clears any backing
        // size set earlier.
        value = value with { SurfaceBackingPixelSize = surface is { BackingPixelWidth: { } w, BackingPixelHeight: { } h }
            ? new PixelSize(Clamped(w), Clamped(h)) : null };
        return value;
    }

    /// <summary>
    /// Picks the first bc7 block offer whose tile size and compression are 64 and lz4 or left out.
    /// Missing layer and full flags count as false, and no match gives FirstOrDefault's default.
    /// </summary>
    private static TileOffer Tiles(IEnumerable<FormatOffer> offers) =>
        offers.Where(offer => offer.Codec == "bc7" && offer.Layout == "bc7Blocks"
                && (offer.Tile ?? 64) == 64 && (offer.Compression ?? "lz4") == "lz4")
            .Select(offer => new TileOffer(Maximum(offer), offer.Layer ?? false, offer.Full ?? false, offer.ComposeRate))
            .FirstOrDefault();

    /// <summary>
    /// Offers with a codec or layout token this side does not know are dropped, not rejected, and
    /// missing hardware-decode flags count as false.
    /// </summary>
    private static List<DisplayFormat> Formats(IEnumerable<FormatOffer> offers) =>
        offers.Select(offer => (Codec: Codec(offer.Codec), Layout: Layout(offer.Layout), Offer: offer))
            .Where(entry => entry.Codec is not null && entry.Layout is not null)
            .Select(entry => new DisplayFormat(
                entry.Codec!.Value, entry.Layout!.Value, Maximum(entry.Offer),
                entry.Offer.HardwareDecode ?? false, (int?)entry.Offer.MaximumFrameRate))
            .ToList();

    /// <summary>
    /// A missing maximum defaults to 16,384 on that side, so an offer with no limits allows
    /// 16384×16384.
    /// </summary>
    private static PixelSize Maximum(FormatOffer offer) => new(
        Clamped(offer.MaximumWidth ?? 16_384), Clamped(offer.MaximumHeight ?? 16_384));

    /// <summary>
    /// Null marks an unknown codec, and Formats filters it out.
    /// </summary>
    private static CodecKind? Codec(string token) => token switch
    {
        "raw" => CodecKind.Raw, "hevc" => CodecKind.Hevc, "h264" => CodecKind.H264, _ => null
    };

    /// <summary>
    /// Any codec other than Raw or Hevc is sent as "h264".
    /// </summary>
    private static string CodecToken(CodecKind codec) => codec switch
    { CodecKind.Raw => "raw", CodecKind.Hevc => "hevc", _ => "h264" };

    private static PixelLayout? Layout(string token) => token switch
    {
        "nv12VideoRange" => PixelLayout.Nv12VideoRange, "bgra" => PixelLayout.Bgra, _ => null
    };

    /// <summary>
    /// Any restriction not listed here, such as one the display cannot decode, falls through to
    /// "displayCannotDecode".
    /// </summary>
    private static string RestrictionToken(QualityRestriction restriction) => restriction switch
    {
        QualityRestriction.LinkTooSlowForLossless => "linkTooSlow",
        QualityRestriction.RawFailedInSession => "rawFailedInSession",
        QualityRestriction.RawFailedWithDisplay => "rawFailedWithDisplay",
        _ => "displayCannotDecode"
    };

    /// <summary>
    /// Materialises the sequence once, so the lazy query runs a single time before its length is
    /// checked.
    /// </summary>
    private static T[]? NullIfEmpty<T>(IEnumerable<T> elements) =>
        elements.ToArray() is { Length: > 0 } values ? values : null;

    /// <summary>
    /// Keeps a long within 0 to int.MaxValue before narrowing, so -5 becomes 0 and 5,000,000,000
    /// becomes 2,147,483,647 instead of wrapping.
    /// </summary>
    internal static int Clamped(long value) => (int)Math.Clamp(value, 0, int.MaxValue);

    /// <summary>
    /// Used in both directions by LinkToken and Link, and the first matching row wins in each.
    /// </summary>
    private static readonly (LinkKind Link, string Token)[] LinkTokens =
    [
        (LinkKind.Thunderbolt, "thunderbolt"), (LinkKind.Ethernet, "ethernet"),
        (LinkKind.Wifi, "wifi"), (LinkKind.UsbNetwork, "usbNetwork"),
        (LinkKind.DeviceCable, "deviceCable"), (LinkKind.Unknown, "unknown"),
    ];

    /// <summary>
    /// Shared by QualityToken and Quality, so a level added here gains both its outgoing token and
    /// its parsing.
    /// </summary>
    private static readonly (QualityLevel Level, string Token)[] QualityTokens =
    [
        (QualityLevel.Low, "low"), (QualityLevel.Medium, "medium"),
        (QualityLevel.High, "high"), (QualityLevel.Highest, "highest"),
    ];
}
