using System.Runtime.InteropServices;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>The calls around the low-level keyboard and mouse hooks (winuser.h), as user32 declares them.</summary>
internal static partial class LowLevelHooks
{
    /// <summary>Map type MAPVK_VSC_TO_VK (1) turns a scan code into a virtual key.</summary>
    [LibraryImport("user32.dll", EntryPoint = "MapVirtualKeyW")]
    public static partial uint MapVirtualKey(uint code, uint mapType);

    [LibraryImport("user32.dll", EntryPoint = "PostThreadMessageW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool PostThreadMessage(uint threadId, uint message, nuint wParam, nint lParam);

    /// <summary>Negative while the key is down.</summary>
    [LibraryImport("user32.dll")]
    public static partial short GetAsyncKeyState(int virtualKey);

    [LibraryImport("user32.dll")]
    public static partial nint CallNextHookEx(nint hook, int code, nuint wParam, nint lParam);

    [LibraryImport("kernel32.dll")]
    public static partial uint GetCurrentThreadId();
}

/// <summary>MSLLHOOKSTRUCT, what a WH_MOUSE_LL hook is handed: the wheel delta or X button is MouseData's high word.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct MouseHookData
{
    public WindowApi.Point Point;
    public uint MouseData;
    public uint Flags;
    public uint Time;
    public nuint ExtraInfo;
}

/// <summary>The virtual-key codes (VK_*) read here.</summary>
internal enum VirtualKey
{
    Shift = 0x10,
    Control = 0x11,

    /// <summary>VK_MENU.</summary>
    Alt = 0x12,
    CapsLock = 0x14,
    Escape = 0x1B,
    LeftWindows = 0x5B,
    RightWindows = 0x5C,
}
