using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>The input desktop and keyboard state (winuser.h), as user32 declares them.</summary>
internal static partial class User32
{
    /// <summary>Generic access rights (winnt.h).</summary>
    public static class Generic
    {
        /// <summary>GENERIC_ALL.</summary>
        public const uint All = 0x10000000;
    }

    /// <summary>The desktop that receives user input, or 0 when this process may not open it.</summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    public static partial nint OpenInputDesktop(uint flags, [MarshalAs(UnmanagedType.Bool)] bool inherit, uint desiredAccess);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool CloseDesktop(nint desktop);

    /// <summary>In milliseconds.</summary>
    [LibraryImport("user32.dll")]
    public static partial uint GetDoubleClickTime();

    /// <summary>The high bit is set while the key is down; the low bit while a toggle key such as Caps Lock is on.</summary>
    [LibraryImport("user32.dll")]
    public static partial short GetKeyState(int virtualKey);
}
