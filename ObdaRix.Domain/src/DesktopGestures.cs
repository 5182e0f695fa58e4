using System.Collections.Generic;

namespace ObdaRix.Domain;

/// <summary>
/// The keystrokes that drive each pointer-free gesture, in press order.
/// </summary>
public sealed record DesktopGesturePress(
    DesktopGestureAction Recorded,
    IReadOnlyList<DesktopInputEvent> Keys);

/// <summary>
/// How a pointer-free gesture reaches Mission Control and the Spaces beside it,
/// as a sequence of keystrokes sent with Control held.
/// </summary>
public sealed class DesktopGestures
{
    private bool isMissionControlOpen;

    /// <summary>
    /// The arrow key each gesture sends.
    /// </summary>
    private static readonly Dictionary<DesktopGestureAction, ushort> Arrows = new()
    {
        [DesktopGestureAction.MissionControl] = 82,
        [DesktopGestureAction.AppWindows] = 81,
        [DesktopGestureAction.SpaceRight] = 79,
        [DesktopGestureAction.SpaceLeft] = 80,
    };

    /// <summary>
    /// Returns the keystrokes that drive one gesture.
    ///
    /// Asking for app windows while Mission Control is open sends Mission
    /// Control's own keys instead, which closes it. Where Control is not
    /// already held, the arrow is wrapped in a Control press and release.
    /// </summary>
    public DesktopGesturePress Press(DesktopGestureAction action, DesktopKeyModifiers held)
    {
        // AppWindows is swapped for MissionControl only while the tracked state says Mission
        // Control is open.
        var recorded = action == DesktopGestureAction.AppWindows && isMissionControlOpen
            ? DesktopGestureAction.MissionControl
            : action;
        // Each MissionControl press toggles the state, so two presses in a row read as open and
        // then closed.
        isMissionControlOpen ^= recorded == DesktopGestureAction.MissionControl;

        var arrow = Arrows[recorded];
        var modifiers = held | DesktopKeyModifiers.Control;
        var sequence = new DesktopInputEvent[]
        {
            new DesktopInputEvent.KeyDown(arrow, modifiers),
            new DesktopInputEvent.KeyUp(arrow, modifiers),
        };

        // Control is pressed and released around the arrow only when the caller is not already
        // holding it.
        DesktopInputEvent[] keys = held.HasFlag(DesktopKeyModifiers.Control)
            ? sequence
            : [
                 new DesktopInputEvent.KeyDown(224, modifiers),
                 .. sequence,
                 new DesktopInputEvent.KeyUp(224, held),
             ];
        return new(recorded, keys);
    }

    /// <summary>
    /// Clears the tracked state without sending keys, so the next AppWindows request goes through
    /// unchanged.
    /// </summary>
    public void Pressed() => isMissionControlOpen = false;
}
