namespace ObdaRix.Wire;

/// <summary>Whether the host's screens are locked.</summary>
public sealed record LockState(bool Locked) : IControlMessage
{
    public static ushort Kind => 22;
}

/// <summary>Host-owned screen brightness.</summary>
public sealed record BrightnessState(long? LevelMillionths = null) : IControlMessage
{
    public static ushort Kind => 23;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FieldCheck.Within(LevelMillionths, 0, 1000000, "levelMillionths", "");
        return this;
    }
}
