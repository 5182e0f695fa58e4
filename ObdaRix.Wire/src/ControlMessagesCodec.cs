using System.Collections.Frozen;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using System.Text.Unicode;

namespace ObdaRix.Wire;

/// <summary>The control stream's codec: each message's kind and its JSON body, read through
/// <see cref="ControlJsonContext"/> and then through the message's own field checks.</summary>
public static class ControlMessages
{
    /// <summary>One message type: its kind on the wire and its generated JSON metadata.</summary>
    private sealed record Entry(ushort Kind, Type Type, JsonTypeInfo Info)
    {
        /// <summary>The JSON names the message knows, to list any other a body carries.</summary>
        public FrozenSet<string> Names { get; } = Info.Properties.Select(property => property.Name).ToFrozenSet();
    }

    private static Entry Of<T>(JsonTypeInfo<T> info) where T : IControlMessage => new(T.Kind, typeof(T), info);

    private static readonly Entry[] Entries =
    [
        Of(ControlJsonContext.Default.DisplayGreeting),
        Of(ControlJsonContext.Default.ComputerGreeting),
        Of(ControlJsonContext.Default.Refusal),
        Of(ControlJsonContext.Default.PanelChanged),
        Of(ControlJsonContext.Default.SurfaceChanged),
        Of(ControlJsonContext.Default.StreamAnnouncement),
        Of(ControlJsonContext.Default.FrameAccepted),
        Of(ControlJsonContext.Default.PictureRequest),
        Of(ControlJsonContext.Default.TimeProbe),
        Of(ControlJsonContext.Default.TimeReply),
        Of(ControlJsonContext.Default.HealthBeat),
        Of(ControlJsonContext.Default.StatisticsReport),
        Of(ControlJsonContext.Default.CursorShape),
        Of(ControlJsonContext.Default.CursorPosition),
        Of(ControlJsonContext.Default.OverlayState),
        Of(ControlJsonContext.Default.SpeedTestStart),
        Of(ControlJsonContext.Default.SpeedTestCancel),
        Of(ControlJsonContext.Default.SpeedTestReport),
        Of(ControlJsonContext.Default.SleepNotice),
        Of(ControlJsonContext.Default.WakeNotice),
        Of(ControlJsonContext.Default.GoodbyeNotice),
        Of(ControlJsonContext.Default.LockState),
        Of(ControlJsonContext.Default.BrightnessState),
        Of(ControlJsonContext.Default.BrightnessRequest),
        Of(ControlJsonContext.Default.SoundState),
        Of(ControlJsonContext.Default.SoundVolumeState),
        Of(ControlJsonContext.Default.SoundVolumeRequest),
        Of(ControlJsonContext.Default.MicrophoneState),
        Of(ControlJsonContext.Default.MicrophonePermissionRequest),
        Of(ControlJsonContext.Default.CameraState),
        Of(ControlJsonContext.Default.CameraPermissionRequest),
        Of(ControlJsonContext.Default.CameraFormatRequest),
        Of(ControlJsonContext.Default.CameraPictureRequest),
        Of(ControlJsonContext.Default.MicrophonePermissionWithdrawal),
        Of(ControlJsonContext.Default.CameraPermissionWithdrawal),
        Of(ControlJsonContext.Default.TilesReceived),
        Of(ControlJsonContext.Default.PointerEvents),
        Of(ControlJsonContext.Default.Scroll),
        Of(ControlJsonContext.Default.Magnify),
        Of(ControlJsonContext.Default.PenEvents),
        Of(ControlJsonContext.Default.SessionSettings),
        Of(ControlJsonContext.Default.DisplayRequest),
        Of(ControlJsonContext.Default.KeyboardState),
        Of(ControlJsonContext.Default.KeyEvents),
        Of(ControlJsonContext.Default.TextFocus),
        Of(ControlJsonContext.Default.ComputerLockState),
        Of(ControlJsonContext.Default.PowerRequest),
        Of(ControlJsonContext.Default.WakeAddresses),
        Of(ControlJsonContext.Default.WakeCall),
        Of(ControlJsonContext.Default.WakeRequest),
        Of(ControlJsonContext.Default.StagePresentationRequest),
        Of(ControlJsonContext.Default.StagePresentationState),
        Of(ControlJsonContext.Default.DesktopControlRequest),
        Of(ControlJsonContext.Default.DesktopControlState),
        Of(ControlJsonContext.Default.DesktopInput),
        Of(ControlJsonContext.Default.KeyboardMouseState),
        Of(ControlJsonContext.Default.KeyboardMouseInput),
        Of(ControlJsonContext.Default.FilesSharingState),
        Of(ControlJsonContext.Default.FilesAccessState),
        Of(ControlJsonContext.Default.FilesRequest),
        Of(ControlJsonContext.Default.FilesReply),
        Of(ControlJsonContext.Default.FilesChanged),
        Of(ControlJsonContext.Default.FilesAsk),
    ];

    private static readonly FrozenDictionary<ushort, Entry> ByKind = Entries.ToFrozenDictionary(entry => entry.Kind);
    private static readonly FrozenDictionary<Type, Entry> ByType = Entries.ToFrozenDictionary(entry => entry.Type);

    /// <summary>The kind a message goes out under.</summary>
    public static ushort KindOf(IControlMessage message) => ByType[message.GetType()].Kind;

    /// <summary>The message's body: its JSON, UTF-8.</summary>
    public static byte[] Serialize(IControlMessage message)
        => JsonSerializer.SerializeToUtf8Bytes(message, ByType[message.GetType()].Info);

    /// <summary>Reads one body of the given kind. An unknown kind is refused as <see
    /// cref="ControlFault.UnknownKind"/>, a body that is not UTF-8 as <see
    /// cref="ControlFault.MalformedText"/>, JSON the message cannot be read from as <see
    /// cref="ControlFault.InvalidField"/>, and a field its checks cannot accept with the check's
    /// fault. With <paramref name="recordUnknownFields"/>, the names the message does not know are
    /// listed too.</summary>
    public static ParsedControl Parse(ushort kind, ReadOnlySpan<byte> body, bool recordUnknownFields)
    {
        if (!ByKind.TryGetValue(kind, out var entry))
            return new ParsedControl.Refused(ControlFault.UnknownKind, $"kind {kind}");
        if (!Utf8.IsValid(body))
            return new ParsedControl.Refused(ControlFault.MalformedText, "$");
        IControlMessage? message;
        try
        {
            message = (IControlMessage?)JsonSerializer.Deserialize(body, entry.Info);
        }
        catch (JsonException error)
        {
            return new ParsedControl.Refused(ControlFault.InvalidField, error.Path ?? "$");
        }
        if (message is null)
            return new ParsedControl.Refused(ControlFault.InvalidField, "$");
        var check = new FieldCheck();
        if (recordUnknownFields)
            ListUnknownFields(body, entry.Names, check.Listed);
        try
        {
            return new ParsedControl.Decoded(message.Checked(check), check.Listed);
        }
        catch (FieldFault fault)
        {
            return new ParsedControl.Refused(fault.Fault, fault.Message);
        }
    }

    /// <summary>The top-level names of a body, already read once as valid JSON, that the message
    /// does not know.</summary>
    private static void ListUnknownFields(ReadOnlySpan<byte> body, FrozenSet<string> names, List<string> listed)
    {
        var reader = new Utf8JsonReader(body);
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.PropertyName && reader.CurrentDepth == 1
                && reader.GetString() is { } name && !names.Contains(name))
                listed.Add(name);
        }
    }
}
