namespace ObdaRix.Wire;

/// <summary>The outcome of parsing.</summary>
public abstract record ParsedControl
{
    /// <summary>
    /// The private constructor limits results to the two nested kinds, so a parse is always either
    /// decoded or refused.
    /// </summary>
    private ParsedControl()
    {
    }

    /// <summary>A recognized message, and the names it listed.</summary>
    public sealed record Decoded(IControlMessage Message, IReadOnlyList<string> Listed) : ParsedControl;

    /// <summary>A message this build refuses outright.</summary>
    public sealed record Refused(ControlFault Fault, string Detail) : ParsedControl;
}
