using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>What the pointing device did.</summary>
public static class DesktopEvent
{
    public const string Move = "move";
    public const string Down = "down";
    public const string Up = "up";
    public const string Scroll = "scroll";
    public const string KeyDown = "keyDown";
    public const string KeyUp = "keyUp";

    /// <summary>
    /// KeyDown and KeyUp share this list with pointer actions, so one message kind can carry both.
    /// </summary>
    internal static readonly string[] All = [Move, Down, Up, Scroll, KeyDown, KeyUp];
}

/// <summary>A mouse button: the host observed it itself.</summary>
public static class MouseButton
{
    public const string Left = "left";
    public const string Right = "right";
    public const string Middle = "middle";
    public const string Back = "back";
    public const string Forward = "forward";

    /// <summary>
    /// Unlike PointerButton, these are buttons the host tracked itself, so more are allowed.
    /// </summary>
    internal static readonly string[] All = [Left, Right, Middle, Back, Forward];
}

/// <summary>What a scroll's deltas count.</summary>
public static class ScrollUnit
{
    public const string Line = "line";
    public const string Pixel = "pixel";

    internal static readonly string[] All = [Line, Pixel];
}

/// <summary>A scroll's inertia, within one pointing device.</summary>
internal static class DesktopMomentum
{
    /// <summary>
    /// "none" is left out: a desktop scroll either has inertia in one of these phases or omits the
    /// field.
    /// </summary>
    internal static readonly string[] All = [MomentumPhase.Began, MomentumPhase.Changed,
                                             MomentumPhase.Ended];
}

/// <summary>What the operator did to the keyboard and the pointing device together.</summary>
public sealed record KeyboardMouseState([property: JsonPropertyName("turnedOff")] string State)
    : IControlMessage
{
    /// <inheritdoc />
    public static ushort Kind => 55;

    IControlMessage IControlMessage.Checked(FieldCheck check) =>
        new KeyboardMouseState(check.Recognised(State, KeyboardMouse.All, "turnedOff",
                                                "state"));
}
