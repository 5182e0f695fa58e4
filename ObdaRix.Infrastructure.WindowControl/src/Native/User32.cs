using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.WindowControl.Native;

/// <summary>Foreground, placement and hot-key functions (winuser.h), as user32 declares them.</summary>
internal static unsafe partial class User32
{
    [LibraryImport("user32.dll")]
    public static partial nint GetForegroundWindow();

    /// <summary>Flags GA_PARENT (1), GA_ROOT (2) or GA_ROOTOWNER (3).</summary>
    [LibraryImport("user32.dll")]
    public static partial nint GetAncestor(nint window, uint flags);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool IsZoomed(nint window);

    /// <summary>True when the window was visible before the call.</summary>
    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool ShowWindow(nint window, int command);

    /// <summary>The window's outer rectangle, invisible resize borders included.</summary>
    public static unsafe bool GetWindowRect(nint window, out WindowApi.Rect rect)
    {
        rect = default;
        fixed (WindowApi.Rect* bounds = &rect)
        {
            return GetWindowRect(window, bounds);
        }
    }

    /// <summary>The id of the thread that made the window; the process's id is written to processId.</summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    public static partial uint GetWindowThreadProcessId(nint window, out uint processId);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool RegisterHotKey(nint window, int id, uint modifiers, uint virtualKey);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool UnregisterHotKey(nint window, int id);

    /// <summary>
    /// Takes the RECT by pointer: WindowApi.Rect is another assembly's struct, which the generated
    /// marshalling cannot take by reference.
    /// </summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static unsafe partial bool GetWindowRect(nint window, WindowApi.Rect* rect);
}
