namespace ObdaRix.Wire;

/// <summary>A request for an action on the display.</summary>
/// <param name="Action">What to do, from <see cref="DisplayAction"/>.</param>
/// <param name="Level">The level to test, one of <see cref="QualityLevel"/>; used only with <c>quality</c>.</param>
public sealed record DisplayRequest(string Action, string? Level = null) : IControlMessage
{
    /// <summary>The message's number on the wire.</summary>
    public static ushort Kind => 42;

    /// <summary>A read of an action against its set, with a level required only for <c>quality</c>.</summary>
    /// <remarks>A <c>level</c> with any action but <c>quality</c> is dropped from the message rather than refused.</remarks>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // A missing action refuses the message before the token check runs.
        FieldCheck.Require(Action is not null, "action");
        // The action checked here is the one carried forward in both branches below.
        var action = check.Known(Action, DisplayAction.All, "action", string.Empty);
        // For quality, a missing level throws instead of being dropped; for any other action, a
        // level that was sent is removed and listed, not refused.
        return action == "quality"
            ? this with { Level = FieldCheck.Token(Level ?? throw new FieldFault(ControlFault.InvalidField, "level"), QualityLevel.All, "level", string.Empty) }
            : new DisplayRequest(action, check.Dropped(Level, "level", string.Empty));
    }
}
