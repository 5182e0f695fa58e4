namespace ObdaRix.Domain;

/// <summary>
/// The capture origin of a client whose cursor is being captured:
/// - Parked   = the point the cursor is parked at.
/// - Dpi      = this display's DPI.
/// It also carries the Caps Lock state, the held modifiers and whether the
/// End key is down.
/// </summary>
public sealed record CaptureOrigin(
    DesktopPoint Parked,
    int Dpi,
    bool IsCapsLockOn,
    ShortcutModifiers HeldModifiers,
    bool IsEndKeyDown);
