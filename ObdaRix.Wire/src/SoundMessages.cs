using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Wire;

/// <summary>The host's sound capabilities; the peer's no-ops and buttons pick up from it.</summary>
/// <param name="Playback">How the host hears the peers, one <see cref="SoundPlayback"/> value.</param>
/// <param name="Output">The host's playback output, one <see cref="SoundOutput"/> value.</param>
/// <param name="Muted">Whether that output is muted.</param>
/// <param name="Channel">Which channels of the computer's sound the display plays; absent means stereo.</param>
public sealed record SoundState(string Playback,
                                string Output,
                                bool Muted,
                                string? Channel = null) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 25;

    /// <summary>
    /// The `with` expression builds a copy, so the received record itself is left unchanged.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
        => this with
        {
            Playback = check.Recognised(Playback, SoundPlayback.All,
                                        "failed",
                                        "playback", SoundFields.NoPrefix),

            Output = check.Recognised(Output, SoundOutput.All,
                                      "other",
                                      "output", SoundFields.NoPrefix)
        };
}

/// <summary>The host's playback-output volume; the peer sends levels to it.</summary>
/// <param name="LevelMillionths">The volume, or none while the output's volume cannot be read.</param>
/// <param name="Muted">Whether the output is muted.</param>
/// <param name="LevelSettable">Whether peers can raise or lower the volume from here.</param>
/// <param name="MuteSettable">Whether peers can mute or unmute from here.</param>
public sealed record SoundVolumeState(long? LevelMillionths,
                                      bool Muted,
                                      bool LevelSettable,
                                      bool MuteSettable) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 26;

    /// <summary>
    /// The level is nullable; null means the output's volume cannot be read, and it is passed on as
    /// null.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // The bounds 0 and 1 000 000 match the scale used for every millionths level in these
        // messages.
        FieldCheck.Within(LevelMillionths, 0, Millionths.Whole,
                          "levelMillionths", SoundFields.NoPrefix);

        return this;
    }
}

/// <summary>A peer's request to set the host's playback-output volume and mute state.</summary>
/// <param name="LevelMillionths">The wanted level, clamped into [0, 1 000 000].</param>
/// <param name="Muted">The wanted mute state.</param>
public sealed record SoundVolumeRequest(long LevelMillionths,
                                        bool Muted) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 27;

    /// <summary>
    /// The requested level uses the same 0 to 1 000 000 scale as SoundVolumeState.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FieldCheck.Within(LevelMillionths, 0, Millionths.Whole,
                          "levelMillionths", SoundFields.NoPrefix);

        return this;
    }
}
