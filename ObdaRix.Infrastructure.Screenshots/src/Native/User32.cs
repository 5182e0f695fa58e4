using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Screenshots.Native;

/// <summary>Cursors, icons, system metrics and display affinity (winuser.h), as user32 declares them.</summary>
internal static partial class User32
{
    /// <summary>IDC_ARROW and IDC_CROSS, the system cursors' resource ids.</summary>
    public const nint IdcArrow = 32512, IdcCross = 32515;

    /// <summary>SM_CXCURSOR.</summary>
    public const int SmCxCursor = 13;

    [LibraryImport("user32.dll")]
    public static partial nint SetCursor(nint cursor);

    /// <summary>With no instance, the name is the id of a system cursor.</summary>
    [LibraryImport("user32.dll", EntryPoint = "LoadCursorW", SetLastError = true)]
    public static partial nint LoadCursor(nint instance, nint cursorName);

    [LibraryImport("user32.dll")]
    public static partial int GetSystemMetrics(int index);

    /// <summary>The bitmaps handed back are copies the caller deletes.</summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetIconInfo(nint icon, out IconInfo iconInfo);

    [LibraryImport("user32.dll", SetLastError = true)]
    public static partial nint CreateIconIndirect(in IconInfo iconInfo);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool DestroyIcon(nint icon);

    /// <summary>Affinity WDA_NONE (0) means the window is captured like any other.</summary>
    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetWindowDisplayAffinity(nint window, out uint affinity);
}

/// <summary>ICONINFO: IsIcon zero makes a cursor, with its hot spot.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct IconInfo
{
    public int IsIcon;
    public uint HotX;
    public uint HotY;
    public nint Mask;
    public nint Colour;
}
