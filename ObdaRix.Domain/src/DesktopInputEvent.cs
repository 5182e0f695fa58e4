namespace ObdaRix.Domain;

/// <summary>
/// A single desktop input event: a relative move, a button press or
/// release, a wheel scroll, or a key press or release.
/// </summary>
public abstract record DesktopInputEvent
{
    /// <summary>
    /// A private constructor means only the nested records can derive from this type, so the set of
    /// event kinds is closed and a switch over them can cover every case.
    /// </summary>
    private DesktopInputEvent()
    {
    }

    /// <summary>Relative move.</summary>
    public sealed record Move(long Dx, long Dy) : DesktopInputEvent;

    /// <summary>
    /// Paired with ButtonUp, so each press needs a matching release.
    /// </summary>
    public sealed record ButtonDown(DesktopButton Button) : DesktopInputEvent;

    public sealed record ButtonUp(DesktopButton Button) : DesktopInputEvent;

    /// <summary>Wheel delta.</summary>
    public sealed record Scroll(long Dx, long Dy) : DesktopInputEvent;

    /// <summary>
    /// Key press, identified by its usage code, with the modifiers held.
    /// </summary>
    public sealed record KeyDown(ushort Usage, DesktopKeyModifiers Modifiers) : DesktopInputEvent;

    public sealed record KeyUp(ushort Usage, DesktopKeyModifiers Modifiers) : DesktopInputEvent;
}
