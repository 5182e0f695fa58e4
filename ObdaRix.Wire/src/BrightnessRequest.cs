using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Wire;

/// <summary>A peer asks the host to set the display's brightness.</summary>
/// <param name="LevelMillionths">
/// The wanted level, in millionths of the display's safe brightness range:
/// 0 is the dimmest the display allows, 1 000 000 the brightest.
/// </param>
public sealed record BrightnessRequest(long LevelMillionths) : IControlMessage
{
    /// <summary>Its message kind.</summary>
    public static ushort Kind => 24;

    /// <summary>
    /// The bounds 0 and 1 000 000 match the documented scale, where 1 000 000 millionths is the
    /// brightest the display allows.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FieldCheck.Within(LevelMillionths, 0, Millionths.Whole,
                          "levelMillionths", SoundFields.NoPrefix);

        return this;
    }
}
