namespace ObdaRix.Application;
using System.Linq;
using ObdaRix.Domain;

/// <summary>
/// Everything known about a screen another computer offers: its identity, the formats it decodes, and what
/// it lets us do with it. The stream window sizes, chooses a format and offers capabilities from nothing more.
/// </summary>
/// <param name="Id">The display's identity.</param>
/// <param name="Name">What the display calls itself.</param>
/// <param name="Link">How this computer and the display are joined.</param>
/// <param name="Panel">The display's physical and usable pixel size.</param>
/// <param name="Formats">Every frame format the display can decode, in the display's own order of preference. At least one.</param>
/// <param name="Tiles">The tile layer the display offers, or null when it decodes only whole frames, as every display
/// that predates tiles does.</param>
/// <param name="SharesSound">It will play this computer's system sound.</param>
/// <param name="SharesCamera">It will show this computer's camera.</param>
/// <param name="SharesTouch">Its touches drive this computer's pointer.</param>
/// <param name="SharesKeyboardMouse">Typing at it types into this computer.</param>
/// <param name="SharesPower">This computer can wake it for a viewing.</param>
/// <param name="SharesSecureScreen">Its secure screen — sign-in and the like — may be seen.</param>
/// <param name="Tools">The bigger tools it offers under the session: files dropped onto the window, picture in picture,
/// control of the computer's own screen. Nothing when it predates them.</param>
/// <param name="DeviceKind">What kind of screen the display is — "Mac", "iPad" or "iPhone" — or null when it cannot say.</param>
/// <param name="Version">The display app's version and build, or null when its hello had neither.</param>
/// <param name="Model">What the display is, in words — "iPad Pro" or "MacBook Pro" — or null when it cannot say.</param>
/// <param name="ModelIdentifier">What the display is, in its own
/// machine's words — the machine's identifier, or null when it cannot say.</param>
/// <param name="SystemVersion">The display's own operating system's version, or null when it cannot say.</param>
internal sealed record DisplayFacts(
    InstallationId Id,
    string Name,
    LinkKind Link,
    DisplayPanel Panel,
    IReadOnlyList<DisplayFormat> Formats,
    TileOffer? Tiles = null,
    bool SharesSound = false,
    bool SharesCamera = false,
    bool SharesTouch = false,
    bool SharesKeyboardMouse = false,
    bool SharesPower = false,
    bool SharesSecureScreen = false,
    DisplayTools Tools = DisplayTools.None,
    string? DeviceKind = null,
    DisplayAppVersion? Version = null,
    string? Model = null,
    string? ModelIdentifier = null,
    string? SystemVersion = null)
{
    /// <summary>
    /// The header allowance is added to every payload, tiled or whole, before the gibibyte cap is
    /// applied.
    /// </summary>
    private const long HeaderMaximum = 1024; // Room for a frame descriptor's fields.
    /// <summary>
    /// Each raw row may carry up to this many bytes of padding beyond its pixels, so a stride is
    /// never assumed to equal the width.
    /// </summary>
    private const long RowPaddingMaximum = 4096;
    /// <summary>
    /// A compressed frame is sized as one and a half bytes a pixel plus this slack, since an
    /// encoder can exceed its nominal size on a hard frame.
    /// </summary>
    private const long CompressedAllowance = 1_048_576;
    /// <summary>
    /// The cap keeps the limit inside a uint; two to the thirtieth is 1,073,741,824, well below
    /// uint's maximum.
    /// </summary>
    private const long FrameLimitMaximum = 1L << 30; // One gibibyte.
    /// <summary>
    /// Tiles are square blocks this many pixels a side, so a block covers sixteen pixels.
    /// </summary>
    private const int TileBands = 4;

    /// <summary>Whether the display decodes any uncompressed format.</summary>
    public bool DecodesRaw => Formats.Any(format => format.Codec == CodecKind.Raw);

    /// <summary>What kind of screen the display announced itself to be; a screen that announced nothing is shown as a laptop.</summary>
    public DisplayDevice Device => DeviceOf(DeviceKind);

    /// <summary>The kind of screen a device kind names; anything but "iPad" or "iPhone", or nothing, is a laptop.</summary>
    public static DisplayDevice DeviceOf(string? kind) => kind switch
    {
        "iPad" => DisplayDevice.IPad,
        "iPhone" => DisplayDevice.IPhone,
        _ => DisplayDevice.Mac
    };

    /// <summary>
    /// Whether what this display lets us do includes what an offer names. An offer it does not know is not allowed.
    /// </summary>
    public bool Shares(string offer) => offer switch
    {
        "touch" => SharesTouch,
        "keyboardMouse" => SharesKeyboardMouse,
        "power" => SharesPower,
        "secureScreen" => SharesSecureScreen,
        "files" => Tools.HasFlag(DisplayTools.Files),
        "pictureInPicture" => Tools.HasFlag(DisplayTools.PictureInPicture),
        "desktopControl" => Tools.HasFlag(DisplayTools.DesktopControl),
        _ => false
    };

    /// <summary>Whether the display decodes any compressed format.</summary>
    public bool DecodesCompressedVideo => Formats.Any(format => format.Codec != CodecKind.Raw);

    /// <summary>The format a kind of frame travels as, when the display decodes it.</summary>
    public DisplayFormat? Format(CodecKind codec, PixelLayout layout)
        => Formats.FirstOrDefault(format => format.Codec == codec && format.Layout == layout);

    /// <summary>
    /// The largest a frame for this display can be: the biggest payload of any format it decodes, or of its tiles,
    /// with room for the frame's descriptor, and never more than a gibibyte.
    /// </summary>
    public uint FrameLimit
    {
        // With no formats and no tiles the limit is zero, which DefaultIfEmpty supplies instead of
        // Max throwing on an empty sequence.
        get
        {
            // A display without a tile layer adds no candidate, so only its whole-frame formats
            // decide the limit.
            IEnumerable<long> tiles = Tiles == null ? [] : [TilePayload(Tiles.Maximum)];
            // The cast is lossless only because the minimum is taken first; payloads are computed
            // in long so large panels cannot overflow int.
            return (uint)Math.Min(
                Formats.Select(Payload).Concat(tiles).Select(payload => HeaderMaximum + payload).DefaultIfEmpty(0).Max(),
                FrameLimitMaximum);
        }
    }

    /// <summary>The most a frame in a format can take at its largest size.</summary>
    private static long Payload(DisplayFormat format) => format.Codec == CodecKind.Raw
        ? format.Layout == PixelLayout.Bgra
            ? ((long)format.Maximum.Width * 4 + RowPaddingMaximum) * format.Maximum.Height
            : (format.Maximum.Width + RowPaddingMaximum) * (format.Maximum.Height + format.Maximum.Height / 2L)
        : (long)format.Maximum.Width * format.Maximum.Height * 3 / 2 + CompressedAllowance;

    /// <summary>A frame's tiles together at their largest: sixteen bytes for every four-by-four block, with a little to spare.</summary>
    private static long TilePayload(PixelSize maximum)
    {
        // Width and height round up to whole blocks: a 1920 by 1080 frame is 480 by 270 blocks,
        // 129,600 blocks, 2,073,600 bytes.
        long tiles = (maximum.Width + 3L) / TileBands * ((maximum.Height + 3L) / TileBands) * (TileBands * TileBands);
        // One extra byte per 255 plus 64 leaves headroom; for 2,073,600 bytes that adds 8,131 and
        // 64, giving 2,081,795.
        return tiles + tiles / 255 + 64;
    }
}
