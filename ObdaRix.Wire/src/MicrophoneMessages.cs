using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Wire;

/// <summary>The host's microphone: whether one is present, and the peers' ask about it.</summary>
/// <param name="Availability">
/// How things stand, one <see cref="MicrophoneAvailability"/> value.
/// </param>
/// <param name="HoldsPicture">
/// Whether the host is holding the shared microphone for peers; an old host reports none.
/// </param>
public sealed record MicrophoneState(
    string Availability,

    bool? HoldsPicture = null) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 28;

    /// <summary>
    /// HoldsPicture is carried through unchanged, so a null from an older host stays null.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
        => this with
        {
            Availability = check.Recognised(Availability, MicrophoneAvailability.All,
                                            "failed",
                                            "availability", "")
        };
}

/// <summary>Asks the host for a turn at the shared microphone.</summary>
public sealed record MicrophonePermissionRequest() : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 29;
}
