#pragma warning disable 1591

using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRix.Wire {

	#region Session messages

	/// <summary>
	/// On read, omitted optional members take the constructor defaults, so a greeting with only dvp
	/// and displayID yields pairingID null and resume false. On write, a null pairingID or
	/// DisplayCapabilities is left out of the JSON, while resume is always written because it is a
	/// bool.
	/// </summary>
	public sealed record DisplayGreeting(
		int dvp,
		string displayID,
		string? pairingID = null,
		bool resume = false,
		[property: JsonPropertyName("displayCapabilities")] IReadOnlyList<string>? DisplayCapabilities = null);

	/// <summary>
	/// Keys such as "host.name" are single flat property names taken verbatim from
	/// JsonPropertyName, not nested objects. ObliviousEnabled and ObliviousGraceSeconds are
	/// nullable, so when they are null both keys are dropped from the output.
	/// </summary>
	public sealed record ComputerGreeting(
		int dvp,
		[property: JsonPropertyName("host.name")] string HostName,
		[property: JsonPropertyName("host.nsid")] string HostNSID,
		[property: JsonPropertyName("host.addr")] IReadOnlyList<string> HostAddresses,
		[property: JsonPropertyName("host.capabilities")] IReadOnlyList<string>? HostCapabilities = null,
		[property: JsonPropertyName("oblivious.enabled")] bool? ObliviousEnabled = null,
		[property: JsonPropertyName("oblivious.grace")] int? ObliviousGraceSeconds = null);

	/// <summary>
	/// Besides being sent on its own, this record is reachable nested as the refusal member of
	/// FilesReply, where the same dotted keys apply.
	/// </summary>
	public sealed record Refusal(
		[property: JsonPropertyName("refusal.reason")] string Reason,
		[property: JsonPropertyName("dvp.supported")] IReadOnlyList<int>? DvpSupported = null);

	#endregion

	#region Settings

	public sealed record PanelChanged(bool splitVertical, string[]? layout);

	/// <summary>
	/// Missing members on read fall back to top 0, left 0, width 1, height 1 and maximized false.
	/// For example, {"width":0.5} gives width 0.5 with the other four at those defaults. All five
	/// are value types, so WhenWritingNull never omits any of them.
	/// </summary>
	public sealed record SurfaceChanged(
		double top = 0,
		double left = 0,
		double width = 1,
		double height = 1,
		bool maximized = false);

	/// <summary>
	/// stride becomes "packed" when absent on read. The dimensions are unsigned 64-bit values, so
	/// reading a negative value, a fraction or a quoted number throws under strict number handling.
	/// </summary>
	public sealed record StreamAnnouncement(ulong width, ulong codedWidth, ulong height, ulong codedHeight, string stride = "packed");

	/// <summary>
	/// The round-trip value uses the key "roundTrip" and is read and written by RoundTripEncoder
	/// rather than as a plain number. clockOffset is an ordinary number under its own name.
	/// </summary>
	public sealed record FrameAccepted(
		[property: JsonPropertyName("roundTrip")] [property: JsonConverter(typeof(RoundTripEncoder))] long RoundTripUsec,
		long clockOffset);

	public sealed record PictureRequest(string[]? layout, string? lockname, string? creating);

	public sealed record TimeProbe(long t1);

	/// <summary>
	/// The JSON keys stay t1, t2 and t3, while the C# properties for the second and third are
	/// ReceivingComputer and SendingComputer. t1 shares its name with the single field of TimeProbe
	/// and HealthBeat.
	/// </summary>
	public sealed record TimeReply(
		long t1,
		[property: JsonPropertyName("t2")] long ReceivingComputer,
		[property: JsonPropertyName("t3")] long SendingComputer);

	public sealed record HealthBeat(long t1);

	public sealed record StatisticsReport(string text, ulong totalRepaints);

	#endregion

	#region Input and presence

	public sealed record CursorShape(
		int width,
		int height,
		int dx,
		int dy,
		string pixelFormat,
		int stride,
		[property: JsonPropertyName("displayOrdinal")] int DisplayOrdinal = 0);

	public sealed record CursorPosition(
		double x,
		double y,
		[property: JsonPropertyName("displayOrdinal")] int DisplayOrdinal = 0);

	/// <summary>
	/// Mode's encoding comes from OverlayModeEncoder. The camel-case policy writes the other
	/// Pascal-case members as reconnecting, sessionSeconds and networkSeconds.
	/// </summary>
	public sealed record OverlayState(
		[property: JsonConverter(typeof(OverlayModeEncoder))] OverlayMode Mode,
		bool Reconnecting,
		double SessionSeconds,
		double NetworkSeconds,
		[property: JsonPropertyName("displayOrdinal")] int DisplayOrdinal = 0);

	/// <summary>
	/// System.Text.Json carries byte arrays as base64 strings, so sessionSalt travels as text in
	/// all three speed-test records.
	/// </summary>
	public sealed record SpeedTestStart(byte[] sessionSalt);

	public sealed record SpeedTestCancel(byte[] sessionSalt);

	public sealed record SpeedTestReport(byte[] sessionSalt);

	public sealed record SleepNotice(string? reason = null);
	public sealed record WakeNotice(string? reason = null);
	public sealed record GoodbyeNotice(string? reason = null);
	public sealed record LockState(IReadOnlyList<string> locks);
	public sealed record BrightnessState(double value, double step, IReadOnlyList<int>? scale, IReadOnlyList<double>? expectedChange, bool pending);
	public sealed record BrightnessRequest(double value);
	public sealed record SoundState(bool output, IReadOnlyList<double> outputVolumes, string muteMode);
	public sealed record SoundVolumeState(IReadOnlyList<double> outputVolumes, string muteMode, double step, bool pending);
	public sealed record SoundVolumeRequest(IReadOnlyList<double> outputVolumes);
	public sealed record MicrophoneState(bool input, double gain, double step, bool pending);
	public sealed record MicrophonePermissionRequest(bool input);
	public sealed record CameraState(string permission, int chosenIndex, IReadOnlyList<CameraFormat> formats, CameraFormat? last, bool pending);
	public sealed record CameraPermissionRequest(string permission);
	public sealed record CameraFormatRequest(int index);
	public sealed record CameraPictureRequest(string requestId);
	public sealed record MicrophonePermissionWithdrawal();
	public sealed record CameraPermissionWithdrawal();

	public sealed record TilesReceived(ulong tile);

	/// <summary>
	/// display defaults to 0 when absent on read. t, x and y are independent JSON arrays whose
	/// lengths the type itself does not relate.
	/// </summary>
	public sealed record PointerEvents(double[] t, double[] x, double[] y, int display = 0);

	public sealed record Scroll(double x, double y, double dx, double dy, int display = 0, double[]? t = null);

	public sealed record Magnify(
		double x,
		double y,
		double clientWidth,
		double clientHeight,
		double scale,
		int display = 0);

	public sealed record PenEvents(
		double[] t,
		double[] x,
		double[] y,
		double[] pressure,
		double[]? size = null,
		double? xup = null,
		double? yup = null,
		double? zup = null,
		int display = 0);

	/// <summary>
	/// With no members, this record, like the two permission withdrawals, serializes to {}. On
	/// read, any properties inside its object are skipped under the default unmapped-member
	/// handling.
	/// </summary>
	public sealed record SessionSettings();

	public sealed record DisplayRequest(string kind, bool enabled);

	public sealed record KeyboardState(bool captureMode, bool hasFocus, string focusPid, bool shortcuts);
	public sealed record KeyEvents(EventEntry[] k);
	public sealed record TextFocus(bool editable, bool disable, bool allowEnable);

	public sealed record ComputerLockState(bool locked);
	public sealed record PowerRequest(string kind, bool enabled);
	public sealed record WakeAddresses(IReadOnlyList<string>? ip, IReadOnlyList<string>? broadcast, IReadOnlyList<string>? unicast);
	public sealed record WakeCall(string? broadcastAddresses, string? unicastAddresses);
	public sealed record WakeRequest(string action);

	public sealed record StagePresentationRequest(string[] layout, bool enabled);

	public sealed record StagePresentationState(
		bool enabled,
		string[] layout,
		bool active,
		string[] appPath,
		bool[] suspended);

	public sealed record DesktopControlRequest(string minimumMode, bool enabled, string observedDisplayID);

	public sealed record DesktopControlState(
		bool enabled,
		string minimumMode,
		string observedDisplayID,
		bool active,
		string highestOfferedMode,
		string status);

	public sealed record DesktopInput(
		string kind,
		string modifier,
		string key,
		string button,
		double x,
		double y,
		double delta);

	public sealed record KeyboardMouseState(
		bool enabled,
		bool active,
		string observedDisplayID);

	public sealed record KeyboardMouseInput(
		string kind,
		string modifier,
		string key,
		string button,
		double x,
		double y,
		double delta);

	public sealed record FilesSharingState(
		bool enabled,
		bool listing,
		bool prefetching);

	public sealed record FilesAccessState(string[]? items);

	/// <summary>
	/// Every member has a default, so even {} deserializes: command is "", item, folder and after
	/// are zero, items, path and request are null, and the flags are false.
	/// </summary>
	public sealed record FilesRequest(
		string command = "",
		IReadOnlyList<string>? items = null,
		ulong item = 0,
		long folder = 0,
		string? path = null,
		bool directory = false,
		long after = 0,
		string? request = null,
		bool many = false,
		bool retry = false);

	/// <summary>
	/// Only command has no default. The nested FileDestination entries and Refusal are written with
	/// the same options, so a reply without a refusal omits that key.
	/// </summary>
	public sealed record FilesReply(
		string command,
		FileDestination[]? items = null,
		long folder = 0,
		bool first = false,
		bool complete = false,
		bool many = false,
		long after = 0,
		string? pairingID = null,
		ulong item = 0,
		string[]? path = null,
		Refusal? refusal = null);

	public sealed record FilesChanged(FileFolder[]? folders);

	/// <summary>
	/// This type is not listed in the context but is reached through FilesReply, so its metadata is
	/// generated along with that type. Path, Item and Name are written as path, item and name.
	/// </summary>
	public sealed record FileDestination(string[] Path, ulong Item, string Name);

	/// <summary>
	/// Reached through FilesChanged, this type is written with the keys root and path.
	/// </summary>
	public sealed record FileFolder(long Root, string[] Path);

	public sealed record FilesAsk(ulong item, string? name);

	#endregion

	// Members without explicit keys get camel-case names, and null values are omitted on write.
	// Numbers must be JSON numbers, so a quoted "5" fails. An explicit null for a non-nullable
	// reference member such as HostName throws on read, a key repeated within one object throws
	// instead of the last value winning, and nesting deeper than 16 levels throws. Each
	// JsonSerializable line makes the generator emit typed metadata on this internal partial class
	// for use by the serializer.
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
	internal sealed partial class ControlJsonContext : JsonSerializerContext {
	}
}
#pragma warning restore 1591
