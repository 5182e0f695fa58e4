/*
 * Describes the JSON messages of a control channel as immutable positional records, together with
 * the enums they use, and a source-generated System.Text.Json context that reads and writes them.
 * Each record's wire property names come from its constructor parameter names in camel case, so
 * renaming a parameter changes the protocol. Optional parameters that default to null are left out
 * of written JSON and take their defaults when absent on read, which lets one record carry many
 * optional fields. Every record except FormatOffer is registered with the context; FormatOffer is
 * reached through SurfaceChanged.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>
/// Version, Caps, Display and ProtocolFingerprint must be supplied, and because nullable
/// annotations are respected, a JSON null in Caps, Display or ProtocolFingerprint fails to
/// deserialize. The decode limits and other optional fields are dropped from the written greeting
/// when null, so a greeting built with only the four required values serializes to just those four
/// properties.
/// </summary>
public sealed record DisplayGreeting(
	int Version,
	IReadOnlyList<string> Caps,
	string Display,
	string ProtocolFingerprint,
	string? Nonce = null,
	string? ComputerName = null,
	string? Codec = null,
	long? MaximumWidth = null,
	long? MaximumHeight = null,
	long? MaximumFrameRate = null,
	long? MaximumPixelRate = null,
	bool? HardwareDecode = null,
	bool? HardwareDecodeAtMaximumSize = null,
	long? Tile = null,
	long? PointerSamplingRate = null,
	IReadOnlyList<KeySelector>? KeySelectors = null);

/// <summary>
/// Has the same required four-field shape as DisplayGreeting, with Computer in place of Display and
/// only Nonce optional, so version, caps and fingerprint appear under identical property names in
/// both greetings.
/// </summary>
public sealed record ComputerGreeting(int Version, IReadOnlyList<string> Caps, string Computer, string ProtocolFingerprint, string? Nonce = null);
public sealed record Refusal(string Reason);
public sealed record PanelChanged(string Computer, uint MonitorIndex) : ITransportEnvelope;
/// <summary>
/// Each FormatOffer is written as a nested object in the offers array; FormatOffer gets its
/// serializer from this reference rather than from an attribute of its own.
/// </summary>
public sealed record SurfaceChanged(IReadOnlyList<FormatOffer> Offers) : ITransportEnvelope;
public sealed record StreamAnnouncement(long Generation, long Sequence, long Octets) : ITransportEnvelope;
public sealed record FrameAccepted(long Generation, long Sequence) : ITransportEnvelope;
public sealed record PictureRequest(long Sequence) : ITransportEnvelope;
public sealed record TimeProbe(ulong Identifier, ulong TimestampTicks) : ITransportEnvelope;
/// <summary>
/// Shares the Identifier and TimestampTicks names with TimeProbe and adds ComputerTicks and Source.
/// The ulong values are written as plain JSON numbers, and strict number handling rejects them on
/// read if a peer sends them quoted.
/// </summary>
public sealed record TimeReply(ulong Identifier, ulong TimestampTicks, ulong ComputerTicks, AcceptedTimeSource Source) : ITransportEnvelope;
/// <summary>
/// Every field is optional, so a beat with nothing set serializes as an empty object {}, and each
/// reading can be included or left out independently.
/// </summary>
public sealed record HealthBeat(long? Generation = null, long? Sequence = null, long? Dropped = null, long? Octet = null, long? Ticks = null, SoundHealth? Sound = null, InputHealth? Input = null) : ITransportEnvelope;
/// <summary>
/// All parameters default to null and nulls are not written, so a report carries only the counters
/// and sections that were filled in. For example, setting just Total = 5 writes {"total":5}.
/// </summary>
public sealed record StatisticsReport(long? Computer = null, long? Display = null, long? RecentHourMinute = null, long? RecentDayHour = null, long? RecentWeekDay = null, long? Total = null, long? WeeklyTicks = null, long? MonthlyTicks = null, long? GenerationalTicks = null, long? GenerationalSequences = null, long? GenerationalOctets = null, SoundHealth? Sound = null, DisplayHardware? Hardware = null, DisplayLibraries? Libraries = null, DataCrossing? DataCrossing = null, PanelVariation? PanelVariation = null, DataInspection? Data = null, ApplicationInformation? ApplicationInformation = null, EnvironmentInformation? EnvironmentInformation = null, ClipboardChanged? TextChanged = null, ClipboardRequest? TextRequest = null, ClipboardRequest? TextStored = null, ClipboardUse? OfferedText = null, UploadSuccess? TextDelivered = null, ClipboardUse? WrittenText = null, ClipboardFailure? TextFailed = null, ClipboardRedaction? RedactedText = null, ClipboardChanged? ImageChanged = null, ClipboardRequest? ImageRequest = null, ClipboardRequest? ImageStored = null, ClipboardUse? OfferedImage = null, UploadSuccess? ImageDelivered = null, ClipboardUse? WrittenImage = null, ClipboardFailure? ImageFailed = null, ClipboardRedaction? RedactedImage = null, ClipboardChanged? ComputerTextChanged = null, ClipboardRequest? ComputerTextRequest = null, ClipboardRequest? ComputerTextStored = null, ClipboardUse? OfferedComputerText = null, UploadSuccess? ComputerTextDelivered = null, ClipboardUse? WrittenComputerText = null, ClipboardFailure? ComputerTextFailed = null, ClipboardRedaction? RedactedComputerText = null, ClipboardChanged? ComputerImageChanged = null, ClipboardRequest? ComputerImageRequest = null, ClipboardRequest? ComputerImageStored = null, ClipboardUse? OfferedComputerImage = null, UploadSuccess? ComputerImageDelivered = null, ClipboardUse? WrittenComputerImage = null, ClipboardFailure? ComputerImageFailed = null, ClipboardRedaction? RedactedComputerImage = null) : ITransportEnvelope;
/// <summary>
/// Bgra is a string property, so any pixel data it holds must already be encoded as text by the
/// sender; this context writes the string unchanged.
/// </summary>
public sealed record CursorShape(ulong Generation, uint X, uint Y, uint Width, uint Height, string Bgra) : ITransportEnvelope;
public sealed record CursorPosition(ulong Generation, uint X, uint Y, bool Visible) : ITransportEnvelope;
public sealed record OverlayState(bool Draw, bool CaptureClickThrough) : ITransportEnvelope;
public sealed record SpeedTestStart(int DurationSeconds);
/// <summary>
/// Carries no fields and serializes as {}.
/// </summary>
public sealed record SpeedTestCancel();
/// <summary>
/// Strict number handling forbids NaN and infinities. Writing a report whose value is NaN, for
/// example from dividing zero by zero, throws instead of emitting text.
/// </summary>
public sealed record SpeedTestReport(double Send, double Receive, double Payload, double Echo);
public sealed record SleepNotice(string Computer);
public sealed record WakeNotice(string Computer);
public sealed record GoodbyeNotice(string? Reason = null) : ITransportEnvelope;
public sealed record LockState(string Computer, bool Locked);
public sealed record BrightnessState(IReadOnlyList<BrightnessDisplay> Displays);
public sealed record BrightnessRequest(uint DisplayIndex, uint Percent);
public sealed record SoundState(IReadOnlyList<SoundDevice> Input, IReadOnlyList<SoundDevice> Output);
public sealed record SoundVolumeState(IReadOnlyList<SoundVolume> Input, IReadOnlyList<SoundVolume> Output);
public sealed record SoundVolumeRequest(SoundDirection Direction, ulong Identifier, double Volume);
public sealed record MicrophoneState(string State, IReadOnlyList<SoundVolume>? Channels = null, ulong? ActiveIdentifier = null, double? ActiveVolume = null);
public sealed record MicrophonePermissionRequest(bool Granted);
public sealed record CameraState(string State, IReadOnlyList<CameraDevice>? Cameras = null, string? ActiveSymbolic = null, uint? Width = null, uint? Height = null, uint? FrameRate = null, string? Format = null);
public sealed record CameraPermissionRequest(bool Granted);
public sealed record CameraFormatRequest(string Symbolic);
public sealed record CameraPictureRequest(ulong Sequence);
public sealed record MicrophonePermissionWithdrawal(string Reason) : ITransportEnvelope;
public sealed record CameraPermissionWithdrawal(string Reason) : ITransportEnvelope;
public sealed record TilesReceived(long Generation, long Sequence) : ITransportEnvelope;

/// <summary>
/// Count sits beside a single Samples string instead of a JSON array, so the batch layout inside
/// Samples is set by the code that packs and unpacks it. The same shape repeats in PenEvents and
/// DesktopInput.
/// </summary>
public sealed record PointerEvents(string Device, uint Timestamp, long Sequence, uint Count, string Samples) : ITransportEnvelope;
public sealed record Scroll(long Sequence, string Device, uint Timestamp, double X, double Y, double DeltaX, double DeltaY, bool Inverted, uint Phase, uint MomentumPhase) : ITransportEnvelope;
public sealed record Magnify(long Sequence, string Device, uint Timestamp, double X, double Y, double Magnification, uint Phase) : ITransportEnvelope;
public sealed record PenEvents(string Device, uint Timestamp, long Sequence, uint Count, string Samples) : ITransportEnvelope;

public sealed record SessionSettings(SessionSettingsMode Mode);
public sealed record DisplayRequest(uint MonitorIndex);
public sealed record KeyboardState(IReadOnlyList<string> Pressed, int Reset);
public sealed record KeyEvents(uint Timestamp, long Sequence, string Samples) : ITransportEnvelope;
/// <summary>
/// X, Y and Height have no defaults, so C# callers must pass them. They are still dropped from the
/// JSON when null, so an inactive focus can be sent without coordinates.
/// </summary>
public sealed record TextFocus(bool Active, double? X, double? Y, double? Height) : ITransportEnvelope;
public sealed record ComputerLockState(bool Locked, bool LockScreenViewable);
public sealed record PowerRequest(PowerOperation Operation);
public sealed record WakeAddresses(string Computer, IReadOnlyList<string> Addresses);
/// <summary>
/// Unlike WakeAddresses, which carries a list, WakeCall holds Addresses as one string.
/// </summary>
public sealed record WakeCall(ulong Identifier, WakeStage Stage, WakeState State, string Computer, string Addresses, int RemainingSeconds, int SenderPort);
public sealed record WakeRequest(ulong Identifier, bool Confirm, bool Cancel, bool Show, bool AddressConsent);
public sealed record StagePresentationRequest(bool Enabled);
public sealed record StagePresentationState(StagePresentationSource Source, string Reason);
public sealed record DesktopControlRequest(bool Requested);
public sealed record DesktopControlState(DesktopControlSource Source, bool StreamSettled, string Reason, bool? Shielded = null) : ITransportEnvelope;
public sealed record DesktopInput(string Device, uint Timestamp, long Sequence, uint Count, string Samples) : ITransportEnvelope;
public sealed record KeyboardMouseState(bool Supported, bool Granted, KeyboardMouseOptOut OptOut, string Reason);
public sealed record KeyboardMouseInput(long Sequence, uint Timestamp, bool? Active) : ITransportEnvelope;
public sealed record FilesSharingState(string Path);
public sealed record FilesAccessState(FilesAccessSource Source, bool? Granted, string? Path, string Reason, bool? Shielded = null) : ITransportEnvelope;
/// <summary>
/// One record serves every FilesRequestKind, so the fields a kind does not use stay at their
/// defaults. The nullable ones are then omitted, but Replace, Merge, Offset and Confirmed are value
/// types and are always written. For example, a Browse request still carries "replace":false and
/// "offset":0.
/// </summary>
public sealed record FilesRequest(ulong Identifier, FilesRequestKind Kind, string? Folder = null, IReadOnlyList<string>? Entries = null, string? Source = null, string? Destination = null, bool Replace = false, bool Merge = false, long? Generation = null, string? Relative = null, ulong Offset = 0, bool Confirmed = false);
/// <summary>
/// Offset, Size, Exists and IsDirectory are always written, even when zero or false. A reader
/// therefore cannot tell an unset Size from a zero Size by whether the property is present.
/// </summary>
public sealed record FilesReply(ulong Identifier, FilesRequestKind Kind, FilesReplyResult Result, string? Path = null, IReadOnlyList<string>? Entries = null, string? Reason = null, long? Generation = null, string? Name = null, string? Relative = null, ulong Offset = 0, ulong Size = 0, string? Encoded = null, bool Exists = false, bool IsDirectory = false);
public sealed record FilesChanged(string Path, long Generation, bool Removed = false) : ITransportEnvelope;
public sealed record FilesAsk(ulong Identifier, string Reason);

/// <summary>
/// No string enum converter is configured on the context, so enum values travel as their integer
/// values, which here are declaration positions counted from zero. StaticShow is 0 and Mute is 2,
/// so inserting or reordering members in any of these enums changes what peers receive.
/// </summary>
public enum SessionSettingsMode { StaticShow, CloseConnection, Mute }
public enum StagePresentationSource { Read, Changed, Requested }
public enum DesktopControlSource { Confirmation, Changed, Request, Revocation, OperatingSystem, Accepted }
public enum KeyboardMouseOptOut { Disabled, NotConfigured }
public enum FilesAccessSource { Confirmation, Changed, Request, Application, Read, LocalFolder, LocalChanged, LocalState, Response, Operation, Observed }
public enum FilesRequestKind { State, Browse, Upload, Download, CreateFolder, ReadFolder, Copy, Move, Rename, Delete, Write, Retire, Accept }
/// <summary>
/// The same numbering rule applies here: Refused is 19 on the wire, and adding a result before it
/// shifts every later number.
/// </summary>
public enum FilesReplyResult { Chosen, Granted, Cancelled, Assigned, Listing, Reserved, Uploaded, Downloaded, Changed, WriteReserved, Written, WriteFinished, Created, Copied, Moved, Renamed, Deleted, Retired, Accepted, Refused, Busy, Unsupported, Failed, Observed, ObservedFailure }

/// <summary>
/// Codec and Layout are required and must not be null. Every limit is optional and omitted when
/// unset, mirroring the optional limits in DisplayGreeting.
/// </summary>
public sealed record FormatOffer(
	string Codec,
	string Layout,
	long? MaximumWidth = null,
	long? MaximumHeight = null,
	long? MaximumFrameRate = null,
	long? MaximumPixelRate = null,
	bool? HardwareDecode = null,
	bool? HardwareDecodeAtMaximumSize = null,
	long? Tile = null,
	string? Compression = null,
	bool? Layer = null,
	bool? Full = null,
	long? ComposeRate = null);

// The generator completes ControlJsonContext at compile time from these attributes, producing
// serializers for each listed type and any type reachable from them, such as FormatOffer and the
// enums. CamelCase gives names like monitorIndex, and Strict rejects quoted numbers and non-finite
// doubles. Nulls are skipped when writing, a null in a non-nullable reference member is rejected,
// a repeated property name within one object is rejected, and nesting deeper than 16 levels
// throws. A new message record needs its own attribute here unless a listed type already contains
// it.
[JsonSourceGenerationOptions(
	PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
	DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
	NumberHandling = JsonNumberHandling.Strict,
	RespectNullableAnnotations = true,
	AllowDuplicateProperties = false,
	MaxDepth = 16)]
[JsonSerializable(typeof(DisplayGreeting))]
[JsonSerializable(typeof(ComputerGreeting))]
[JsonSerializable(typeof(Refusal))]
[JsonSerializable(typeof(PanelChanged))]
[JsonSerializable(typeof(SurfaceChanged))]
[JsonSerializable(typeof(StreamAnnouncement))]
[JsonSerializable(typeof(FrameAccepted))]
[JsonSerializable(typeof(PictureRequest))]
[JsonSerializable(typeof(TimeProbe))]
[JsonSerializable(typeof(TimeReply))]
[JsonSerializable(typeof(HealthBeat))]
[JsonSerializable(typeof(StatisticsReport))]
[JsonSerializable(typeof(CursorShape))]
[JsonSerializable(typeof(CursorPosition))]
[JsonSerializable(typeof(OverlayState))]
[JsonSerializable(typeof(SpeedTestStart))]
[JsonSerializable(typeof(SpeedTestCancel))]
[JsonSerializable(typeof(SpeedTestReport))]
[JsonSerializable(typeof(SleepNotice))]
[JsonSerializable(typeof(WakeNotice))]
[JsonSerializable(typeof(GoodbyeNotice))]
[JsonSerializable(typeof(LockState))]
[JsonSerializable(typeof(BrightnessState))]
[JsonSerializable(typeof(BrightnessRequest))]
[JsonSerializable(typeof(SoundState))]
[JsonSerializable(typeof(SoundVolumeState))]
[JsonSerializable(typeof(SoundVolumeRequest))]
[JsonSerializable(typeof(MicrophoneState))]
[JsonSerializable(typeof(MicrophonePermissionRequest))]
[JsonSerializable(typeof(CameraState))]
[JsonSerializable(typeof(CameraPermissionRequest))]
[JsonSerializable(typeof(CameraFormatRequest))]
[JsonSerializable(typeof(CameraPictureRequest))]
[JsonSerializable(typeof(MicrophonePermissionWithdrawal))]
[JsonSerializable(typeof(CameraPermissionWithdrawal))]
[JsonSerializable(typeof(TilesReceived))]
[JsonSerializable(typeof(PointerEvents))]
[JsonSerializable(typeof(Scroll))]
[JsonSerializable(typeof(Magnify))]
[JsonSerializable(typeof(PenEvents))]
[JsonSerializable(typeof(SessionSettings))]
[JsonSerializable(typeof(DisplayRequest))]
[JsonSerializable(typeof(KeyboardState))]
[JsonSerializable(typeof(KeyEvents))]
[JsonSerializable(typeof(TextFocus))]
[JsonSerializable(typeof(ComputerLockState))]
[JsonSerializable(typeof(PowerRequest))]
[JsonSerializable(typeof(WakeAddresses))]
[JsonSerializable(typeof(WakeCall))]
[JsonSerializable(typeof(WakeRequest))]
[JsonSerializable(typeof(StagePresentationRequest))]
[JsonSerializable(typeof(StagePresentationState))]
[JsonSerializable(typeof(DesktopControlRequest))]
[JsonSerializable(typeof(DesktopControlState))]
[JsonSerializable(typeof(DesktopInput))]
[JsonSerializable(typeof(KeyboardMouseState))]
[JsonSerializable(typeof(KeyboardMouseInput))]
[JsonSerializable(typeof(FilesSharingState))]
[JsonSerializable(typeof(FilesAccessState))]
[JsonSerializable(typeof(FilesRequest))]
[JsonSerializable(typeof(FilesReply))]
[JsonSerializable(typeof(FilesChanged))]
[JsonSerializable(typeof(FilesAsk))]
internal sealed partial class ControlJsonContext : JsonSerializerContext;
