namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>
/// Where shortcuts left a window. Remembered it by handle, so a later shortcut can put
/// that same window back where it was. `Before` is the frame it was restored to, when
/// it had to be restored from maximised, so putting the window back puts it where the
/// shortcut found it rather than back to the size it was maximised at.
/// </summary>
internal readonly record struct Placement(DesktopRect Before, DesktopRect After);
