using System.Text.Json.Serialization;

namespace ObdaRix.Wire
{
   // Control messages are camelCase and null members are left out when writing.
   // This context is both the serializer's metadata and the one place a
   // control-vocabulary type must be registered: a type left out here has no
   // source-generated serializer.
   [JsonSourceGenerationOptions(
      PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
      DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
      NumberHandling = JsonNumberHandling.Strict,
      RespectNullableAnnotations = true,
      AllowDuplicateProperties = false,
      MaxDepth = 16
   )]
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
   // Controlled-computer remote desktop: the request, the offer state, and
   // input replies/frames (pointer-shaped and keyboard-shaped).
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
   internal sealed partial class ControlJsonContext : JsonSerializerContext { }
}
