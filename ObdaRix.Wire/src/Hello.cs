using System;
using System.Linq;
using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>
/// One codec and layout the sender can encode, with the limits that apply to it. Limits left out mean
/// the codec is usable at the format's own size.
/// </summary>
/// <param name="Codec">The codec token, one of <see cref="Wire.Codec"/>.</param>
/// <param name="Layout">The pixel layout the codec is offered in.</param>
/// <param name="MaximumWidth">Widest surface this codec handles, in pixels.</param>
/// <param name="MaximumHeight">Tallest surface this codec handles, in pixels.</param>
/// <param name="MaximumFrameRate">Highest frame rate, in frames per second.</param>
/// <param name="MaximumPixelRate">Highest pixel rate, in pixels per second.</param>
/// <param name="HardwareDecode">Whether the codec is decoded in hardware on this machine.</param>
/// <param name="HardwareDecodeAtMaximumSize">Whether hardware decoding still holds at the maximum size.</param>
/// <param name="Tile">On a tiled format, how many tiles may be retained.</param>
/// <param name="Compression">On a tiled format, the compression retained tiles need; absent means none.</param>
/// <param name="Layer">On a layer format only, true when the display also holds the rest of the frame.</param>
/// <param name="Full">True when the display also holds the layer the frames are relative to.</param>
/// <param name="ComposeRate">On a layer-and-full pairing only, how fast the full member composes tiles while
/// its layer is open, in bytes a second.</param>
public sealed partial record FormatOffer(string Codec, string Layout, long? MaximumWidth = null,
  long? MaximumHeight = null, long? MaximumFrameRate = null, long? MaximumPixelRate = null,
  bool? HardwareDecode = null, bool? HardwareDecodeAtMaximumSize = null, long? Tile = null,
  string? Compression = null, bool? Layer = null, bool? Full = null, long? ComposeRate = null)
{
  /// <summary>
  /// What no displayed surface is larger than, in either dimension.
  /// </summary>
  public const long LargestDimension = 16384;

  /// <summary>Listing more formats than this in one offer is something only a confused or hostile end
  /// would do.</summary>
  private const int MaximumCount = 16;

  /// <summary>
  /// Filters an offered format list, keeping the offers this build can use and noting the index of
  /// each other offer in check.Listed. Accepted offers keep their input order, so the result may be
  /// shorter than the input but is never reordered.
  /// </summary>
  internal static FormatOffer[] Checked(FormatOffer[] offers, FieldCheck check)
  {
    // The count is checked against 0 to MaximumCount, so an empty list is within range and gives
    // an empty result.
    FieldCheck.Within(offers.Length, 0, MaximumCount, "formats", "");
    // Only the first bc7Blocks offer is checked as tiles; any later one is listed as unrecognised.
    var result = new System.Collections.Generic.List<FormatOffer>(offers.Length);
    // This flag makes only one tiled offer reach CheckedTiles, whatever the array holds.
    var atlasSeen = false;
    // The index is kept rather than using foreach because it goes into every reported field name
    // and every listed entry.
    for (var i = 0; i < offers.Length; i++)
    {
      // A null entry matches neither branch below, so it is noted as formats[i] instead of being
      // dereferenced.
      var offer = offers[i];
      // This prefix makes reported names read like "formats[3].maximumWidth", so a problem can be
      // traced to one entry.
      var where = $"formats[{i}].";
      // A bc7 offer in any other layout fails this test. It also fails the video test below, so it
      // is listed like any unknown format.
      if (offer is not null && offer.Codec is "bc7" && offer.Layout is "bc7Blocks" && !atlasSeen)
      {
        atlasSeen = true;
        // Tiled offers go through their own check, since Tile and Compression apply to them and
        // the video limits below do not.
        result.Add(offer.CheckedTiles(check, where));
        // The continue keeps an accepted tiled offer from also being weighed as a video offer.
        continue;
      }
      // Only the three video codecs in these two layouts are clamped. Any other codec and layout
      // pair is noted as unrecognised.
      if (offer is not null && offer.Codec is "raw" or "hevc" or "h264"
        && offer.Layout is "nv12VideoRange" or "bgra")
        result.Add(offer with
        {
          MaximumWidth = check.Clamp(offer.MaximumWidth, 2, LargestDimension, "maximumWidth", where),
          MaximumHeight = check.Clamp(offer.MaximumHeight, 2, LargestDimension, "maximumHeight", where),
          MaximumFrameRate = check.Clamp(offer.MaximumFrameRate, 1, 1000, "maximumFrameRate", where),
          MaximumPixelRate = check.Clamp(offer.MaximumPixelRate, 1, long.MaxValue, "maximumPixelRate", where),
        });
      else
        check.Listed.Add($"formats[{i}]");
    }
    // The list was sized to offers.Length, the most it can hold. It is often shorter, since listed
    // offers are left out.
    return result.ToArray();
  }
}

/// <summary>
/// The colour tags a frame carries. The display draws a colour buffer as though it carried these tags,
/// so agreeing the tags is agreeing how the frame is drawn.
/// </summary>
/// <param name="Primaries">The colour primaries.</param>
/// <param name="Transfer">The transfer function.</param>
/// <param name="Matrix">The YCbCr matrix.</param>
/// <param name="ChromaLocation">Where chroma samples sit.</param>
public sealed record Colour(string Primaries, string Transfer, string Matrix, string ChromaLocation);

/// <summary>
/// A measured distribution: the median, and optionally the 95th percentile and the least value.
/// </summary>
public sealed record Distribution(long Median, long? P95 = null, long? Least = null);

/// <summary>
/// Platform tokens.
/// </summary>
public static class Platform
{
  /// <summary>Windows.</summary>
  public const string Windows = "windows";

  /// <summary>Every platform token named.</summary>
  internal static readonly string[] All = [Windows];
}

/// <summary>
/// Device kind tokens.
/// </summary>
public static class DeviceKind
{
  /// <summary>An iPad.</summary>
  public const string IPad = "iPad";

  /// <summary>An iPhone.</summary>
  public const string IPhone = "iPhone";

  /// <summary>Every device kind named.</summary>
  internal static readonly string[] All = [IPad, IPhone];
}

/// <summary>
/// The model families a catalogue reports, closed on the receiver: a family not named here reads as
/// <see cref="Other"/>.
/// </summary>
public static class ModelFamily
{
  /// <summary>Any family not named here.</summary>
  public const string Other = "other";

  /// <summary>Every family a catalogue may report.</summary>
  private static readonly string[] All =
    ["iMac", "macBookPro", "macBookAir", "macBook", "macMini", "macStudio", "macPro", Other];

  /// <summary>
  /// Reads a token into the vocabulary. A missing or unknown family reads as <see cref="Other"/>.
  /// </summary>
  public static string Of(string? token) => token is not null && All.Contains(token) ? token : Other;
}

/// <summary>
/// Link class tokens.
/// </summary>
public static class LinkClass
{
  /// <summary>A Thunderbolt cable, or a connection carrying one.</summary>
  public const string Thunderbolt = "thunderbolt";

  /// <summary>Ethernet.</summary>
  public const string Ethernet = "ethernet";

  /// <summary>Wi-Fi.</summary>
  public const string Wifi = "wifi";

  /// <summary>USB networking.</summary>
  public const string UsbNetwork = "usbNetwork";

  /// <summary>A direct cable between the device and the computer.</summary>
  public const string DeviceCable = "deviceCable";

  /// <summary>An interface whose kind cannot be established.</summary>
  public const string Unknown = "unknown";

  /// <summary>Every link class named.</summary>
  internal static readonly string[] All =
    [Thunderbolt, Ethernet, Wifi, UsbNetwork, DeviceCable, Unknown];
}

/// <summary>
/// Feature tokens a host or a client may name.
/// </summary>
public static class FeatureOffer
{
  /// <summary>Sound for the session.</summary>
  public const string Sound = "sound";

  /// <summary>The microphone as an input.</summary>
  public const string Microphone = "microphone";

  /// <summary>The camera as an input.</summary>
  public const string Camera = "camera";

  /// <summary>Whether encryption is required over this link.</summary>
  public const string EncryptionRequired = "encryption.required";

  /// <summary>Touch input.</summary>
  public const string Touch = "touch";

  /// <summary>The <c>power</c> command.</summary>
  public const string Power = "power";

  /// <summary>Picture-in-picture presentation.</summary>
  public const string PictureInPicture = "pictureInPicture";

  /// <summary>Desktop control.</summary>
  public const string DesktopControl = "desktopControl";

  /// <summary>Trackpad and keyboard input.</summary>
  public const string KeyboardMouse = "keyboardMouse";

  /// <summary>File transfer to the shared folder.</summary>
  public const string Files = "files";

  /// <summary>The secure screen.</summary>
  public const string SecureScreen = "secureScreen";

  /// <summary>
  /// The most feature tokens one message may carry.
  /// </summary>
  public const int MaximumCount = 32;

  /// <summary>The longest a feature token may be.</summary>
  public const int MaximumNameLength = 64;

  /// <summary>ASCII letters, digits, hyphen, dot and underscore only, within the length limit.</summary>
  public static bool IsValidName(string name) =>
    name.Length is > 0 and <= MaximumNameLength && name.All(static c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_');

  /// <summary>
  /// The feature a request kind requires, or <c>null</c> where it requires none.
  /// </summary>
  public static string? RequiredFor(ushort kind) => kind switch
  {
    >= 37 and <= 45 => Touch,
    47 or 48 => Power,
    50 or 51 => PictureInPicture,
    >= 52 and <= 54 => DesktopControl,
    55 or 56 => KeyboardMouse,
    60 => Files,
    70 => SecureScreen,
    _ => null,
  };
}

/// <summary>
/// How the stage presents the display.
/// </summary>
public static class StagePresentation
{
  /// <summary>Full screen.</summary>
  public const string FullScreen = "fullScreen";

  /// <summary>Picture in picture.</summary>
  public const string PictureInPicture = "pictureInPicture";

  /// <summary>Every presentation named.</summary>
  internal static readonly string[] All = [FullScreen, PictureInPicture];
}

/// <summary>
/// States of a desktop-control offer.
/// </summary>
public static class DesktopControl
{
  /// <summary>Withdrawn: the stage may ask again.</summary>
  public const string Off = "off";

  /// <summary>Control is active.</summary>
  public const string Active = "active";

  /// <summary>The user has not granted the permission.</summary>
  public const string NeedsPermission = "needsPermission";

  /// <summary>Another session holds control.</summary>
  public const string HeldByOther = "heldByOther";

  /// <summary>The screen is locked.</summary>
  public const string Locked = "locked";

  /// <summary>Every state named.</summary>
  internal static readonly string[] All = [Off, Active, NeedsPermission, HeldByOther, Locked];
}

/// <summary>
/// Reasons a desktop-control grant ends.
/// </summary>
public static class DesktopControlEnd
{
  /// <summary>The user went back to full screen.</summary>
  public const string BackToFullScreen = "backToFullScreen";

  /// <summary>The user declined the confirmation.</summary>
  public const string Declined = "declined";

  /// <summary>The permission was taken away mid-session.</summary>
  public const string LostPermission = "lostPermission";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All = [BackToFullScreen, Declined, LostPermission];
}

/// <summary>
/// Readiness states of keyboard and mouse input.
/// </summary>
public static class KeyboardMouse
{
  /// <summary>Ready to deliver input.</summary>
  public const string Ready = "ready";

  /// <summary>The permission this input needs is withheld.</summary>
  public const string NeedsPermission = "needsPermission";

  /// <summary>The user switched input off in settings.</summary>
  public const string TurnedOff = "turnedOff";

  /// <summary>Every state named.</summary>
  internal static readonly string[] All = [Ready, NeedsPermission, TurnedOff];
}

/// <summary>
/// Reasons a session opening is refused.
/// </summary>
public static class RefusalReason
{
  /// <summary>Nothing in common between the versions the two ends accept.</summary>
  public const string IncompatibleVersion = "incompatibleVersion";

  /// <summary>The host is already talking to another receiver.</summary>
  public const string InUse = "inUse";

  /// <summary>The host does not trust this link.</summary>
  public const string NotTrusted = "notTrusted";

  /// <summary>The stream asked for is not supported.</summary>
  public const string UnsupportedStream = "unsupportedStream";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All =
    [IncompatibleVersion, InUse, NotTrusted, UnsupportedStream];
}

/// <summary>Reasons for going to sleep.</summary>
public static class SleepReason
{
  /// <summary>The display went to sleep, the computer did not.</summary>
  public const string DisplaySleep = "displaySleep";

  /// <summary>The computer went to sleep.</summary>
  public const string SystemSleep = "systemSleep";

  /// <summary>The user is away.</summary>
  public const string Away = "away";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All = [DisplaySleep, SystemSleep, Away];
}

/// <summary>What a <c>power</c> command may ask of the sender.</summary>
public static class PowerCause
{
  /// <summary>The computer goes to sleep.</summary>
  public const string Sleep = "sleep";

  /// <summary>The computer shuts down.</summary>
  public const string ShutDown = "shutDown";

  /// <summary>Every cause named.</summary>
  internal static readonly string[] All = [Sleep, ShutDown];
}

/// <summary>
/// Why an ending says it is ending.
/// </summary>
public static class GoodbyeReason
{
  /// <summary>The person using this end has quit it.</summary>
  public const string Quit = "quit";

  /// <summary>The connection is being dropped.</summary>
  public const string Disconnect = "disconnect";

  /// <summary>This end is changing role.</summary>
  public const string RoleChange = "roleChange";

  /// <summary>A newer build was installed.</summary>
  public const string Update = "update";

  /// <summary>The person stopped sharing without quitting.</summary>
  public const string StoppedSharing = "stoppedSharing";

  /// <summary>The user is signing in.</summary>
  public const string SigningIn = "signingIn";

  /// <summary>The user is signing out.</summary>
  public const string SigningOut = "signingOut";

  /// <summary>This end restarts.</summary>
  public const string Restarting = "restarting";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All =
    [Quit, Disconnect, RoleChange, Update, StoppedSharing, SigningIn, SigningOut, Restarting];
}

/// <summary>
/// Why a display answers a picture request the way it does.
/// </summary>
public static class PictureRequestReason
{
  /// <summary>The presenter was flushed.</summary>
  public const string PresenterFlushed = "presenterFlushed";

  /// <summary>The picture needs a stand-alone source.</summary>
  public const string NeedsStandAlone = "needsStandAlone";

  /// <summary>The stage resumed.</summary>
  public const string StageResumed = "stageResumed";

  /// <summary>The stage reset the overlay.</summary>
  public const string OverlayReset = "overlayReset";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All = [PresenterFlushed, NeedsStandAlone, StageResumed, OverlayReset];
}

/// <summary>
/// Tile compression tokens. A token this build does not know is passed through unchanged.
/// </summary>
public static class TileCompression
{
  /// <summary>lz4.</summary>
  public const string Lz4 = "lz4";

  /// <summary>A compression this build does not recognise.</summary>
  public const string Unrecognised = "unrecognised";

  /// <summary>Every token this build understands.</summary>
  internal static readonly string[] All = [Lz4];
}

/// <summary>Quality levels.</summary>
public static class QualityLevel
{
  /// <summary>
  /// These strings are wire tokens. The other end compares them as exact text, so changing a value
  /// or its case is a protocol change.
  /// </summary>
  public const string Low = "low";
  public const string Medium = "medium";
  public const string High = "high";
  public const string Highest = "highest";

  /// <summary>Every level named.</summary>
  internal static readonly string[] All = [Low, Medium, High, Highest];
}

/// <summary>Outcomes of a connection speed test.</summary>
public static class SpeedTestOutcome
{
  /// <summary>
  /// Each outcome is a fixed wire token. All lists every value this build names, so a new outcome
  /// needs adding there too.
  /// </summary>
  public const string Completed = "completed";
  public const string Cancelled = "cancelled";
  public const string Refused = "refused";

  /// <summary>
  /// Keep this array in step with the constants above. A token left out of it is missing from every
  /// check that uses All.
  /// </summary>
  internal static readonly string[] All = [Completed, Cancelled, Refused];
}

/// <summary>States of sound playback on the display.</summary>
public static class SoundPlayback
{
  /// <summary>
  /// These states share some spellings, such as "ready" and "turnedOff", with other vocabularies.
  /// Each class is a separate token set, so the same text means different things in different
  /// fields.
  /// </summary>
  public const string Ready = "ready";
  public const string NoOutput = "noOutput";
  public const string Failed = "failed";
  public const string TurnedOff = "turnedOff";

  /// <summary>
  /// Every playback state must appear here as well as above, so that All lists the full set.
  /// </summary>
  internal static readonly string[] All = [Ready, NoOutput, Failed, TurnedOff];
}

/// <summary>Kinds of sound output.</summary>
public static class SoundOutput
{
  /// <summary>
  /// Output kinds are wire tokens. "other" covers any kind not named here.
  /// </summary>
  public const string BuiltIn = "builtIn";
  public const string Headphones = "headphones";
  public const string Bluetooth = "bluetooth";
  public const string AirPlay = "airPlay";
  public const string DisplayCable = "displayCable";
  public const string Usb = "usb";
  public const string Other = "other";

  /// <summary>
  /// Add a new output kind here as well as above, or All will not include it.
  /// </summary>
  internal static readonly string[] All = [BuiltIn, Headphones, Bluetooth, AirPlay, DisplayCable, Usb, Other];
}

/// <summary>Availability of the microphone.</summary>
public static class MicrophoneAvailability
{
  /// <summary>
  /// Microphone availability tokens. NotDetermined and Denied are separate values, so a receiver
  /// can tell a permission that was never asked for from one that was refused.
  /// </summary>
  public const string Ready = "ready";
  public const string NoInput = "noInput";
  public const string NotDetermined = "notDetermined";
  public const string Denied = "denied";
  public const string Failed = "failed";
  public const string TurnedOff = "turnedOff";

  /// <summary>
  /// All must hold every availability token above.
  /// </summary>
  internal static readonly string[] All = [Ready, NoInput, NotDetermined, Denied, Failed, TurnedOff];
}

/// <summary>Availability of the camera.</summary>
public static class CameraAvailability
{
  /// <summary>
  /// Camera availability has more states than the microphone, adding Suspended and Unsupported. The
  /// two sets are not interchangeable.
  /// </summary>
  public const string Ready = "ready";
  public const string NoCamera = "noCamera";
  public const string NotDetermined = "notDetermined";
  public const string Denied = "denied";
  public const string Suspended = "suspended";
  public const string Unsupported = "unsupported";
  public const string Failed = "failed";
  public const string TurnedOff = "turnedOff";

  /// <summary>
  /// Keep every camera token listed here.
  /// </summary>
  internal static readonly string[] All =
    [Ready, NoCamera, NotDetermined, Denied, Suspended, Unsupported, Failed, TurnedOff];
}

/// <summary>Readiness of an input direction.</summary>
public static class InputReadiness
{
  /// <summary>
  /// This is the smallest readiness vocabulary: input is either ready or waiting on a permission.
  /// </summary>
  public const string Ready = "ready";
  public const string NeedsPermission = "needsPermission";

  /// <summary>
  /// Both readiness tokens must stay in All.
  /// </summary>
  internal static readonly string[] All = [Ready, NeedsPermission];
}

/// <summary>Reasons the effective quality is restricted.</summary>
public static class QualityRestriction
{
  /// <summary>The measured link is too slow.</summary>
  public const string LinkTooSlow = "linkTooSlow";

  /// <summary>Uncompressed has failed once this session.</summary>
  public const string RawFailedInSession = "rawFailedInSession";

  /// <summary>Uncompressed failed with this display.</summary>
  public const string RawFailedWithDisplay = "rawFailedWithDisplay";

  /// <summary>The display cannot decode uncompressed.</summary>
  public const string DisplayCannotDecode = "displayCannotDecode";

  /// <summary>Every reason named.</summary>
  internal static readonly string[] All =
    [LinkTooSlow, RawFailedInSession, RawFailedWithDisplay, DisplayCannotDecode];
}

/// <summary>Notes on why the quality stands where it does.</summary>
public static class QualityNote
{
  /// <summary>The link measured slower than needed.</summary>
  public const string LinkMeasuredSlower = "linkMeasuredSlower";

  /// <summary>Every note named.</summary>
  internal static readonly string[] All = [LinkMeasuredSlower];
}

/// <summary>Actions the display may offer the user.</summary>
public static class DisplayAction
{
  /// <summary>Change the quality.</summary>
  public const string Quality = "quality";

  /// <summary>Test the connection.</summary>
  public const string TestConnection = "testConnection";

  /// <summary>Every action named.</summary>
  internal static readonly string[] All = [Quality, TestConnection];
}

/// <summary>
/// Codec tokens.
/// </summary>
public static class Codec
{
  /// <summary>Uncompressed frames.</summary>
  public const string Raw = "raw";

  /// <summary>HEVC.</summary>
  public const string Hevc = "hevc";

  /// <summary>H.264.</summary>
  public const string H264 = "h264";

  /// <summary>BC7 texture blocks.</summary>
  public const string Bc7 = "bc7";
}

/// <summary>Colour tag tokens.</summary>
public static class ColourTag
{
  /// <summary>
  /// Colour tag tokens carried in Colour. ChromaLeft is the text "left", not a name with a prefix,
  /// so it is compared as a bare word.
  /// </summary>
  public const string Bt709 = "bt709";
  public const string Srgb = "srgb";
  public const string ChromaLeft = "left";
}

/// <summary>
/// The kinds of control message decoding failure.
/// </summary>
public enum ControlFault
{
  /// <summary>A kind this build does not recognise.</summary>
  UnknownKind,

  /// <summary>A text field that is not valid UTF-8.</summary>
  MalformedText,

  /// <summary>A value whose meaning is wrong, such as a token the vocabulary does not name.</summary>
  InvalidField,

  /// <summary>A value out of the range this build accepts.</summary>
  OutOfRange,

  /// <summary>A value this session does not support.</summary>
  UnsupportedValue,
}

/// <summary>
/// A wire value that can be checked field by field.
/// </summary>
internal interface ISample<out T>
{
  /// <summary>Returns the checked value, reporting problems to <paramref name="check"/>.</summary>
  T Checked(FieldCheck check, string prefix);
}

/// <summary>
/// The kinds of keyboard and mouse event.
/// </summary>
public static class KeyboardMouseEvent
{
  /// <summary>Pointer movement and buttons.</summary>
  public const string Point = "point";

  /// <summary>Trackpad magnification.</summary>
  public const string Magnify = "magnify";
}

/// <summary>
/// Denominator for display-relative coordinates.
/// </summary>
public static class Millionths
{
  /// <summary>One unit, the whole display.</summary>
  public const long Whole = 1_000_000;
}
