using System.Runtime.InteropServices;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>The desktop's top-level windows, front to back, and what the window manager says of each.</summary>
internal static partial class TopLevelWindows
{
    /// <summary>DWMWA_EXTENDED_FRAME_BOUNDS and DWMWA_CLOAKED.</summary>
    private const uint ExtendedFrameBounds = 9, Cloaked = 14;

    /// <summary>Every top-level window in z-order, the frontmost first.</summary>
    public static unsafe IReadOnlyList<nint> Read()
    {
        var windows = new List<nint>();
        var handle = GCHandle.Alloc(windows);
        try
        {
            EnumWindows(&Collect, GCHandle.ToIntPtr(handle));
        }
        finally
        {
            handle.Free();
        }

        return windows;
    }

    /// <summary>The frame the window manager draws the window in, without its invisible resize borders.</summary>
    public static unsafe DesktopRect? Frame(nint window)
    {
        WindowApi.Rect bounds;
        return DwmGetWindowAttribute(window, ExtendedFrameBounds, &bounds, (uint)sizeof(WindowApi.Rect)) == 0
            ? bounds.Desktop
            : null;
    }

    public static unsafe string ClassName(nint window)
    {
        char* name = stackalloc char[256];
        int length = GetClassNameW(window, name, 256);
        return new string(name, 0, Math.Max(length, 0));
    }

    /// <summary>Whether the window manager keeps the window off the screen: on another virtual desktop, or hidden by its app.</summary>
    public static unsafe bool IsCloaked(nint window)
    {
        uint cloaked;
        return DwmGetWindowAttribute(window, Cloaked, &cloaked, sizeof(uint)) == 0 && cloaked != 0;
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvStdcall)])]
    private static int Collect(nint window, nint list)
    {
        ((List<nint>)GCHandle.FromIntPtr(list).Target!).Add(window);
        return 1;
    }

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static unsafe partial bool EnumWindows(delegate* unmanaged[Stdcall]<nint, nint, int> callback, nint parameter);

    [LibraryImport("user32.dll")]
    private static unsafe partial int GetClassNameW(nint window, char* className, int maxCount);

    [LibraryImport("dwmapi.dll")]
    private static unsafe partial int DwmGetWindowAttribute(nint window, uint attribute, void* value, uint size);
}
