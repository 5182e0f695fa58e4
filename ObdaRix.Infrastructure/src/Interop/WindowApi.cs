using System.Runtime.InteropServices;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>Windows, messages, the cursor and low-level hooks (winuser.h), as user32 declares them.</summary>
internal static unsafe partial class WindowApi
{
    /// <summary>
    /// Returns 0 on failure, with the reason in the last error.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "CreateWindowExW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    public static partial nint CreateWindowEx(uint exStyle, string className, string? windowName, uint style,
        int x, int y, int width, int height, nint parent, nint menu, nint instance, nint param);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool DestroyWindow(nint window);

    /// <summary>Returns -1 on error, 0 on WM_QUIT, and nonzero for any other message.</summary>
    [LibraryImport("user32.dll", EntryPoint = "GetMessageW", SetLastError = true)]
    public static partial int GetMessage(out Msg message, nint window, uint filterMin, uint filterMax);

    /// <summary>
    /// The return value is whatever the window procedure returned.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "DispatchMessageW")]
    public static partial nint DispatchMessage(in Msg message);

    /// <summary>
    /// PostMessage queues the message and returns without waiting. It fails when the window is gone
    /// or its queue is full.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "PostMessageW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool PostMessage(nint window, uint message, nuint wParam, nint lParam);

    /// <summary>
    /// WM_QUIT goes to the calling thread's queue, so this has to run on the thread whose
    /// GetMessage loop should end.
    /// </summary>
    [LibraryImport("user32.dll")]
    public static partial void PostQuitMessage(int exitCode);

    /// <summary>
    /// A stored value of 0 and a failure both return 0. Only a cleared-then-set last error tells
    /// the two apart.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "GetWindowLongPtrW", SetLastError = true)]
    public static partial nint GetWindowLongPtr(nint window, int index);

    /// <summary>
    /// Returns the previous value, with the same ambiguity about 0 as GetWindowLongPtr.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "SetWindowLongPtrW", SetLastError = true)]
    public static partial nint SetWindowLongPtr(nint window, int index, nint newLong);

    /// <summary>
    /// A destroyed window's handle can be reused, so true means only that some window has this
    /// handle now.
    /// </summary>
    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool IsWindow(nint window);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool IsWindowVisible(nint window);

    /// <summary>
    /// True when the window is minimized.
    /// </summary>
    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool IsIconic(nint window);

    /// <summary>
    /// The flags decide which of position, size and z-order the call actually applies.
    /// </summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool SetWindowPos(nint window, nint insertAfter, int x, int y, int width, int height, uint flags);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetCursorPos(out Point point);

    /// <summary>Where the pointer is, in desktop pixels; null when Windows cannot say, as on a desktop this process cannot reach.</summary>
    public static DesktopPoint? Cursor() => GetCursorPos(out var point) ? new DesktopPoint(point.X, point.Y) : null;

    /// <summary>
    /// A low-level hook is called on the thread that installed it, and that thread has to keep
    /// pumping messages for the calls to arrive.
    /// </summary>
    [LibraryImport("user32.dll", EntryPoint = "SetWindowsHookExW", SetLastError = true)]
    public static partial nint SetWindowsHookEx(int hookId, delegate* unmanaged[Stdcall]<int, nuint, nint, nint> procedure,
        nint module, uint threadId);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool UnhookWindowsHookEx(nint hook);

    /// <summary>POINT.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Point(int x, int y)
    {
        public int X = x;
        public int Y = y;
    }

    /// <summary>RECT: Right and Bottom are exclusive.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect(int left, int top, int right, int bottom)
    {
        public int Left = left;
        public int Top = top;
        public int Right = right;
        public int Bottom = bottom;

        /// <summary>
        /// Width and height are the differences between the edges: Left 10 and Right 110 give a
        /// width of 100.
        /// </summary>
        public readonly DesktopRect Desktop => new(Left, Top, Right - Left, Bottom - Top);
    }

    /// <summary>MSG.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Msg
    {
        public nint Window;
        public uint Message;
        public nuint WParam;
        public nint LParam;
        public uint Time;
        public Point Point;
    }

    /// <summary>KBDLLHOOKSTRUCT, what a WH_KEYBOARD_LL hook is handed.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct KeyboardHookData
    {
        /// <summary>
        /// In Flags, bit 0x80 is set when the key is being released.
        /// </summary>
        public uint VirtualKey;
        public uint ScanCode;
        public uint Flags;
        public uint Time;
        /// <summary>
        /// ExtraInfo is pointer-sized, as ULONG_PTR is.
        /// </summary>
        public nuint ExtraInfo;
    }
}
