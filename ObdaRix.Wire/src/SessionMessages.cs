using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>The computer's answer to a <see cref="DisplayGreeting"/>: who it is, what it runs and
/// the protocol range it speaks.</summary>
/// <param name="Installation">The computer's installation id, a GUID in the "D" format.</param>
/// <param name="LinkClass">The computer's side of the link, one of <see cref="Wire.LinkClass"/>.</param>
/// <param name="OfferedFeatures">The <see cref="FeatureOffer"/> tokens the computer offers.</param>
/// <param name="DisplaySetup">True while the display is being set up; absent otherwise.</param>
/// <param name="OperatingSystem">One of <see cref="Platform"/>.</param>
/// <param name="IdentityKey">The computer's connection identity, base64, when it has one.</param>
public sealed record ComputerGreeting(
    string Installation,
    [property: JsonPropertyName("host.name")] string Name,
    string SystemVersion,
    string AppVersion,
    long Build,
    long Protocol,
    long OldestProtocol,
    string LinkClass,
    string[]? OfferedFeatures = null,
    bool? DisplaySetup = null,
    string? OperatingSystem = null,
    string? IdentityKey = null) : IControlMessage
{
    public static ushort Kind => 2;
}

/// <summary>The display will not take the computer's greeting: why, and the protocol range it
/// speaks, so a version refusal says which side has to update.</summary>
/// <param name="Reason">One of <see cref="RefusalReason"/>.</param>
public sealed record Refusal([property: JsonPropertyName("refusal.reason")] string Reason, long ProtocolVersion, long OldestProtocolVersion) : IControlMessage
{
    public static ushort Kind => 3;
}

/// <summary>The cursor's picture, sent when it changes.</summary>
/// <param name="Png">The picture, PNG in base64.</param>
/// <param name="PixelWidth">The picture's width in pixels.</param>
/// <param name="PixelHeight">The picture's height in pixels.</param>
/// <param name="WidthMillionths">Its width on the display, in millionths of the picture sent.</param>
/// <param name="HeightMillionths">Its height on the display, in millionths of the picture sent.</param>
/// <param name="HotspotXMillionths">The hotspot, in millionths of the cursor's width.</param>
/// <param name="HotspotYMillionths">The hotspot, in millionths of the cursor's height.</param>
public sealed record CursorShape(
    string Png,
    long PixelWidth,
    long PixelHeight,
    long WidthMillionths,
    long HeightMillionths,
    long HotspotXMillionths,
    long HotspotYMillionths) : IControlMessage
{
    public static ushort Kind => 13;
}

/// <summary>One end is going to sleep.</summary>
/// <param name="Reason">One of <see cref="SleepReason"/>; an unknown word is dropped and listed.</param>
public sealed record SleepNotice(string? Reason = null) : IControlMessage
{
    public static ushort Kind => 19;

    IControlMessage IControlMessage.Checked(FieldCheck check)
        => this with { Reason = check.Known(Reason, SleepReason.All, "reason") };
}

/// <summary>One end is awake again.</summary>
public sealed record WakeNotice() : IControlMessage
{
    public static ushort Kind => 20;
}

/// <summary>One end is leaving on purpose.</summary>
/// <param name="Reason">One of <see cref="GoodbyeReason"/>; an unknown word is dropped and listed.</param>
public sealed record GoodbyeNotice(string? Reason = null) : IControlMessage
{
    public static ushort Kind => 21;

    IControlMessage IControlMessage.Checked(FieldCheck check)
        => this with { Reason = check.Known(Reason, GoodbyeReason.All, "reason") };
}

/// <summary>Whether the computer shows its lock screen.</summary>
public sealed record ComputerLockState(bool Locked) : IControlMessage
{
    public static ushort Kind => 46;
}
