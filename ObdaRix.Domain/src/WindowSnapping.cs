namespace ObdaRix.Domain;

/// <summary> What the snap shortcuts move a window to. </summary>
public enum SnapPosition { LeftHalf, RightHalf, TopLeft, TopRight, BottomLeft, BottomRight, Fill, Back }

/// <summary> How a snap ended. </summary>
public enum WindowSnapOutcome { Snapped, CannotMove, NoEarlierFrame }

/// <summary>
/// NoScreenThatWay means no screen lies in the direction asked, unlike CannotMove.
/// </summary>
public enum WindowShortcutOutcome { Moved, NoScreenThatWay, CannotMove }

/// <summary> One row of the window shortcuts. </summary>
public enum WindowShortcutRow
{
    /// <summary>
    /// Declared order is the order the rows take.
    /// </summary>
    Move,
    Snap,
    PictureInPicture,
    ControlDisplay,
    Workspaces,
}
