using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Tells whether this process can open the desktop Windows is currently showing, which is not always the one
/// it is attached to: the logon screen, the secure desktop and UAC prompts are desktops of their own.
/// </summary>
internal static class InputDesktop
{
    public static bool IsReachable()
    {
        // Requesting all access means a desktop that is visible but not openable with full rights
        // counts as unreachable.
        var handle = User32.OpenInputDesktop(0, false, User32.Generic.All);
        if (handle == 0)
            return false;

        // The handle is only a probe, so it is closed straight away.
        User32.CloseDesktop(handle);
        return true;
    }
}
