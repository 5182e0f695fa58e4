/*
 * Enumerations for controlling a desktop remotely: mouse buttons, how control starts, ends and
 * stands, gesture actions, and key modifier flags that can be combined.
 */
namespace ObdaRix.Domain;

public enum DesktopButton { Left, Right, Middle, Back, Forward }

public enum DesktopControlEnd { BackToFullScreen, Declined, LostPermission }

public enum DesktopControlEndReason
{
    StoppedByUser,
    BackToFullScreen,
    PictureLost,
    ScreenLocked,
    NotAllowed,
}

public enum DesktopControlStartOutcome { Activated, ApprovalNeeded, Blocked, NotFound }

public enum DesktopControlState { Off, Active, NeedsPermission, HeldByOther, Locked }

public enum DesktopGestureAction { MissionControl, AppWindows, SpaceLeft, SpaceRight }

[System.Flags]
public enum DesktopKeyModifiers
{
    /// <summary>
    /// Powers of two with None as zero, so Shift | Command is 9.
    /// </summary>
    None = 0,
    Shift = 1,
    Control = 2,
    Option = 4,
    Command = 8,
    CapsLock = 16,
}
