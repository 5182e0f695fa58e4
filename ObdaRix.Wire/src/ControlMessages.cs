namespace ObdaRix.Wire;

using System.Collections.Generic;

/// <summary>How the display's picture updates appear in time, summarised at one point of test (received, shown, dropped).</summary>
internal sealed record Distribution(long? Received = null, long? Presented = null, long? Dropped = null);

/// <summary>One health beat for capture or microphone input.</summary>
internal sealed record InputHealth(long Posted, long Dropped, Distribution? Latency = null);

/// <summary>One health beat for the microphone from the computer.</summary>
internal sealed record SoundHealth(long Posted = 0, long Dropped = 0, Distribution? Latency = null);

/// <summary>First message from the display on a new connection. Carries the protocol version.</summary>
internal sealed record DisplayGreeting(string Type, int Protocol, string? Name = null, string? Identifier = null, int? LastFrame = null);

/// <summary>Reply to a <see cref="DisplayGreeting"/>. Context (dimensions, filter) arrives as a later <see cref="SurfaceChanged"/>.</summary>
internal sealed record ComputerGreeting(string Type, int Protocol, long StartId, string? Panel = null);

/// <summary>Reply to a greeting the computer will not accept.</summary>
internal sealed record Refusal(string Type, string Code);

/// <summary>Announces a panel and whether the display presents it.</summary>
internal sealed record PanelChanged(string Type, string Panel, bool Presented);

/// <summary>Describes the display: its size, whether it can start computer streams, and the available picture filters.</summary>
internal sealed record SurfaceChanged(string Type, int Width, int Height, bool CanStartStreams, string[]? Filters, string? Filter, bool AudioAvailable = false);

/// <summary>A captured frame is about to be sent: exactly three, whole pixels, ending at the frame's first pixel.</summary>
internal sealed record StreamAnnouncement(string Type, string Panel, long FrameId, long AnnouncedAt, long Size, int[] Stride, int[] Offset);

/// <summary>Positive reply to a picture or frame message.</summary>
internal sealed record FrameAccepted(string Type, string Panel, long Timestamp);

/// <summary>
/// Asks for a picture of one panel. Both fields are non-nullable, so with nullable annotations
/// respected, a JSON null for "type" or "panel" fails deserialization instead of producing a record
/// with a null panel. On the wire the names are camel-case: "type" and "panel".
/// </summary>
internal sealed record PictureRequest(string Type, string Panel);

/// <summary>
/// One clock probe. ProbeId is what pairs this probe with its TimeReply, so each probe in flight
/// needs a distinct id, or replies cannot be told apart. ProbedAt is the sender's clock reading at
/// send time and is carried back unchanged in the reply. Under strict number handling, both must be
/// JSON numbers; a quoted value such as "42" is rejected.
/// </summary>
internal sealed record TimeProbe(string Type, long ProbeId, long ProbedAt);

/// <summary>
/// Reply to a TimeProbe. ProbeId and ProbedAt repeat the probe's values, and RepliedAt is the
/// replier's own clock, so the prober holds three readings plus its own arrival time. For example,
/// if the probe left at 1000, RepliedAt is 5040 and the reply arrives at 1080, the round trip is
/// 80. Assuming equal legs, the replier's clock reads 5040 − (1000 + 40) = 4000 ahead. The two
/// clocks need not share an origin, because only differences between them are used.
/// </summary>
internal sealed record TimeReply(string Type, long ProbeId, long ProbedAt, long RepliedAt);

/// <summary>Periodic status: frame pacing, paced audio ("sound") and the sync surface
/// ("input": capture is by recency, Posted is frames captured, Dropped overwritten unread).
/// Every field is optional.</summary>
internal sealed record HealthBeat(long? CaptureRate = null, long? SentFrames = null, long? ReplacedFrames = null, long? BusyArrivals = null, long? PendingSends = null, SoundHealth? Sound = null, InputHealth? Input = null);

/// <summary>Cross-device picture: bytes behind one recorded frame, summarised at one point of test (received, shown, dropped).</summary>
internal sealed record StatisticsReport(string Type, long Frame, long SentAt, long ReceivedAt, long? BytesReceived = null, long? BytesShown = null, long? BytesDropped = null);

/// <summary>The cursor's appearance, announced once when the shape is new and again on each change. Pixels are the page's
/// base64 RGBA at width times height. "kind" is "image" or "named" (a standard shape with its own dimensions, naming a
/// fallback CSS cursor).</summary>
internal sealed record CursorShape(string Type, long AnnouncedAt, string Cursor, string? Kind = null, int? Width = null, int? Height = null, double? HotspotX = null, double? HotspotY = null, string? Pixels = null, string? Fallback = null);

/// <summary>The cursor's position in the desktop's point space. Hidden when the cursor is outside the shared desktop.</summary>
internal sealed record CursorPosition(string Type, long At, double X, double Y, bool Visible);

/// <summary>Lifecycle of the picture's event overlay (a view affordance, not a device); the changes are asserted
/// node-side (and wherever the plugin can compute them), the relayed copy being informational until a port wires
/// window awareness.</summary>
internal sealed record OverlayState(string Type, string State, string Reason);

/// <summary>Computer → display: become the panel's speedtest peer — raw disposable UDP sockets to the
/// reflector's data ports — stream as fast as held in flight is allowed, and report. Two-sided UDP
/// semantics live on the computer (it is the sender that knows what it sent); a transport without raw UDP sockets refuses.</summary>
internal sealed record SpeedTestStart(string Type, string Panel, string[] Addresses, long Port, int Count, int BytesPerPacket, int MaximumInFlight, int TimeoutMilliseconds, double SubmissionPayloadMbps, double SubmissionMbpsDown, double SuccessPayloadMbps, double SuccessMbpsDown, long RttVarianceMicroseconds, int PlateauSampleCount, int PlateauMinimumHits);

/// <summary>Computer → display: stop any test in flight.</summary>
internal sealed record SpeedTestCancel(string Type, string Panel);

/// <summary>Display → computer: send-order timestamps of packets the reflector echoed before the test's deadline,
/// in ascending order. Losses are the difference from what the computer sent, so the result carries of every packet
/// sent what each leg did: delivered, or lost with the reflector echoing a cause (queue, checksum, not-for-us, …) or
/// silence meaning nothing. Whether the display's downingress arrived never crosses the wire: only the computer reads
/// packets, so its counter belongs to the same leg and to the same stock: echoes that arrived but were not read.</summary>
/// <param name="Panel">The panel the measurement is for.</param>
/// <param name="At">Display clock at completion, for latency and proof that this is wake test and not rest.</param>
/// <param name="Delivered">Ascending timestamps of echoes read before the deadline.</param>
/// <param name="Started">Packets whose submission began; zero when the platform's syscall count excludes deferred sockets.</param>
/// <param name="Queued">Packets that preceded a loss with a reason, by the leg they were lost on.</param>
/// <param name="Causes">reflector's lost counters, summed.</param>
/// <param name="Length">payload bytes per packet: the packet, with its frame but not Ethernet (1,500 max), as the test sent.</param>
internal sealed record SpeedTestReport(string Type, string Panel, long At, long[] Delivered, long? Started = null, Distribution? Queued = null, IReadOnlyDictionary<string, long>? Causes = null, int? Length = null);

/// <summary>Display → computer: the display is about to sleep.</summary>
internal sealed record SleepNotice(string Type);

/// <summary>Display → computer: the display just woke up.</summary>
internal sealed record WakeNotice(string Type);

/// <summary>Display → computer: the display closed its page on purpose.</summary>
internal sealed record GoodbyeNotice(string Type);

/// <summary>Computer → display: the desktop's lock state changed.</summary>
internal sealed record LockState(string Type, bool Locked);

/// <summary>Computer → display: the desktop's display brightness changed (computer).</summary>
internal sealed record BrightnessState(string Type, double Computer);

/// <summary>Display → computer: set the display's brightness.</summary>
internal sealed record BrightnessRequest(string Type, double Display);

/// <summary>Computer → display: the desktop's output volume changed (computer).</summary>
internal sealed record SoundState(string Type, double Computer);

/// <summary>Computer → display: the desktop's output volume changed (display + computer).</summary>
internal sealed record SoundVolumeState(string Type, double Display, double Computer);

/// <summary>Display → computer: set the desktop's output volume.</summary>
internal sealed record SoundVolumeRequest(string Type, double Value);

/// <summary>Display → computer: request the desktop's input volume.</summary>
internal sealed record MicrophoneState(string Type);

/// <summary>Display → computer: ask for the microphone's consent (never reset by the computer).</summary>
internal sealed record MicrophonePermissionRequest(string Type);

/// <summary>Computer → display: the camera's consent changed.</summary>
internal sealed record CameraState(string Type, bool Permission, bool Granted);

/// <summary>Display → computer: ask for the camera's consent (never reset by the computer).</summary>
internal sealed record CameraPermissionRequest(string Type);

/// <summary>Display → computer: the active camera's format (framerate and resolution).</summary>
internal sealed record CameraFormatRequest(string Type, double Framerate, int Width, int Height);

/// <summary>Display → computer: a still from the camera, captured as the message leaves — its only moment of success.</summary>
internal sealed record CameraPictureRequest(string Type);

/// <summary>Computer → display: the microphone's consent changed — explicitly, not granted by any withholding default;
/// nothing follows until the display asks (it will not).</summary>
internal sealed record MicrophonePermissionWithdrawal(string Type);

/// <summary>Computer → display: the camera's consent changed — explicitly, not granted by a withholding default.</summary>
internal sealed record CameraPermissionWithdrawal(string Type);

/// <summary>Computer → display: which tiles were received (pure deduped tile ids).</summary>
internal sealed record TilesReceived(string Type, string Panel, long FrameId, long Timestamp, long[] TileIds);

/// <summary>Display → computer: a window's pointer events (golden/02). All fields required.</summary>
internal sealed record PointerEvents(string Type, ulong Session, long Sequence, uint Device, string Kind, float X, float Y, float Pressure, double At);

/// <summary>Display → computer: pan (no scale) and discrete v/h wheel detents.</summary>
internal sealed record Scroll(string Type, ulong Session, long Sequence, uint Device, float X, float Y, float Dx, float Dy, uint Vertical, uint Horizontal, double At);

/// <summary>Display → computer: pinch — focal point and scale ratio, one event per stage.</summary>
internal sealed record Magnify(string Type, ulong Session, long Sequence, uint Device, float X, float Y, double Scale, double At);

/// <summary>Display → computer: a pen's stroke (pressure, axes, barrel buttons); <c>Hover</c> carries no pressure.</summary>
internal sealed record PenEvents(string Type, ulong Session, long Sequence, uint Device, string Kind, float X, float Y, float Pressure, int[]? Buttons, string? Pointer, double At, double? Tilt = null, double? Twist = null, double? Distance = null);

/// <summary>Computer → display: why the connection is closing (no new wire messages; optional on transports that don't take it).</summary>
internal sealed record SessionSettings(string Type, string Reason);

/// <summary>Display → computer: show one of the desktop's displays (its name) or every one of them.</summary>
internal sealed record DisplayRequest(string Type, string? Display);

/// <summary>Computer → display: whether the desktop has a keyboard (connected if one is on the machine — is what a keyboard sends).</summary>
internal sealed record KeyboardState(string Type, bool Connected);

/// <summary>Display → computer: a key pressed (or auto-repeated), fired, or released. Fields required.</summary>
internal sealed record KeyEvents(string Type, ulong Session, long Sequence, uint Device, uint Code, string State, string Kind, double At);

/// <summary>Computer → display: whether a text field on the computer has focus.</summary>
internal sealed record TextFocus(string Type, bool Focusing);

/// <summary>Computer → display: whether the computer is locked (screensaver up).</summary>
internal sealed record ComputerLockState(string Type, bool Locked);

/// <summary>Display → computer: override sleep and unlock; <c>ResetComputerInteractionsDeadline</c> (hard resets only) extends any deadline.</summary>
internal sealed record PowerRequest(string Type, string? Reset, bool? ResetComputerInteractionsDeadline);

/// <summary>The display's identifiers — network addresses, MACs, its users' names — announced once (when it greets) so
/// its number may call another session (doc 56).</summary>
internal sealed record WakeAddresses(string Type, string[]? Addresses = null, string[]? MacAddresses = null, string[]? UserNames = null);

/// <summary>display → computer (doc 56): call the machine with these identifiers and put its first display on the wire — the
/// display's reach to a peer session; the computer it follows asks it to this.</summary>
internal sealed record WakeCall(string Type, string[] Addresses, string[] MacAddresses, string[]? UserNames = null);

/// <summary>Computer → display (doc 56): ask the display to call another session and put its first display on the wire.</summary>
internal sealed record WakeRequest(string Type, string[] Addresses, string[] MacAddresses, string[]? UserNames = null);

/// <summary>Display → computer: change the computer's desktop presentation to this display (measurement for now: "trueColor").</summary>
internal sealed record StagePresentationRequest(string Type, string Display);

/// <summary>Computer → display: the computer switched its desktop's presentation to this display (measurement for now: "trueColor").</summary>
internal sealed record StagePresentationState(string Type, string Display);

/// <summary>Display → computer: share or stop sharing the stage with the computer this display is wired to.</summary>
internal sealed record DesktopControlRequest(string Type, string Display, bool Shared);

/// <summary>Computer → display: the computer's share of its first display changed.</summary>
internal sealed record DesktopControlState(string Type, string Display, bool Shared);

/// <summary>Sharing of the desktop input between the computer and this display.</summary>
internal sealed record DesktopInput(string Type, bool Shared);

/// <summary>Computer → display: what the desktop's input — its devices and each one's settings — looks like, sent whole at
/// first contact (when the feature has acted) and on every change; clients ignore the fields they do not know.</summary>
internal sealed record KeyboardMouseState(string Type, int[] Devices, KeyboardMouseInput? Settings = null);

/// <summary>The input's settings in the desktop's names, and only the fields a device has — per device, since keyboards and pointing
/// devices keep mostly disjoint settings. Durations and intervals are the native values in seconds (OS: durations in ms, intervals in µs).</summary>
internal sealed record KeyboardMouseInput(double? RepeatDelay = null, double? RepeatInterval = null, double? AccelerationProfile = null, double? ScrollLines = null, double? DoubleClickTimeout = null, double? DoubleClickInterval = null, double? DoubleClickDistance = null);

/// <summary>Computer → display: whether the computer shares its files (its home). The reason why sharing has stopped, when it has.</summary>
internal sealed record FilesSharingState(string Type, bool Shared, string? Reason = null);

/// <summary>Computer → display: whether the share URL will open — ask first.</summary>
internal sealed record FilesAccessState(string Type, bool Access);

/// <summary>Display → computer: what the computer's share holds — paths given with a leading separator (its root).</summary>
internal sealed record FilesRequest(string Type, string Name, string Path, long ForResult);

/// <summary>Computer → display: that result's entries — each path with a leading separator, "/" between entries, "type" either "folder" or a
/// MIME type — or null when it does not exist (then "reason" says why: "not found" or "cannot read", passed through from the operating
/// system).</summary>
internal sealed record FilesReply(string Type, string Path, long ForResult, string? Entries = null, string? Reason = null);

/// <summary>Computer → display: the entry at that path has changed; display's listing redraws (anything else behind it updates itself).</summary>
internal sealed record FilesChanged(string Type, string Path);

/// <summary>Computer → display: the share wants your attention (the download card names what it announced: type, size, name).</summary>
internal sealed record FilesAsk(string Type);
