/*
 * Enumerations for captures and capture shortcuts: capture actions and modes, the step after a
 * capture, shortcut refusals, keys, and modifier flags that can be combined.
 */
namespace ObdaRix.Domain;

public enum AfterCapture { OpenEditor, CopyAndClose, SaveAndClose }

public enum CaptureAction
{
    CaptureArea,
    CaptureScreen,
    CaptureText,
    RecordScreen,
    RepeatLastArea,
}

public enum CaptureMode { Area, Window, Screen, RepeatArea, Text }

public enum CaptureShortcutRefusal { NoModifierKeys, SameAsOther }

public enum ShortcutKey
{
    LeftArrow,
    RightArrow,
    UpArrow,
    DownArrow,
    U,
    I,
    J,
    K,
    P,
    Digit1,
    Digit2,
    Digit3,
    Digit4,
    Digit5,
    Digit6,
    Digit7,
    Digit8,
    Digit9,
}

[System.Flags]
public enum ShortcutModifiers
{
    /// <summary>
    /// Powers of two, so Control | Shift is 5.
    /// </summary>
    Control = 1,
    Alt = 2,
    Shift = 4,
    Win = 8,
}
