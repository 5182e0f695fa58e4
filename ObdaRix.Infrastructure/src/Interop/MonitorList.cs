using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>The monitors of the desktop: each one's handle, bounds, work area, GDI name and DPI.</summary>
internal static partial class MonitorList
{
    /// <summary>MDT_EFFECTIVE_DPI.</summary>
    private const int EffectiveDpi = 0;
    /// <summary>The DPI at 100 %, for a monitor whose own cannot be read.</summary>
    private const int UnscaledDpi = 96;

    /// <summary>Every monitor, in the order Windows lists them.</summary>
    public static unsafe IReadOnlyList<(nint Handle, MonitorInfo Info, int Dpi)> Read()
    {
        var handles = new List<nint>();
        var list = GCHandle.Alloc(handles);
        try
        {
            EnumDisplayMonitors(0, null, &Collect, GCHandle.ToIntPtr(list));
        }
        finally
        {
            list.Free();
        }

        var monitors = new List<(nint, MonitorInfo, int)>();
        // A monitor that went away between the listing and the reading is left out.
        foreach (nint monitor in handles)
            if (TryInfo(monitor, out var info))
                monitors.Add((monitor, info, Dpi(monitor)));
        return monitors;
    }

    public static unsafe bool TryInfo(nint monitor, out MonitorInfo info)
    {
        info = new MonitorInfo { Size = (uint)sizeof(MonitorInfo) };
        return GetMonitorInfoW(monitor, ref info);
    }

    /// <summary>The monitor's effective DPI; 96 when it cannot be read.</summary>
    public static int Dpi(nint monitor) =>
        GetDpiForMonitor(monitor, EffectiveDpi, out uint x, out _) == 0 ? (int)x : UnscaledDpi;

    [LibraryImport("user32.dll")]
    public static partial nint MonitorFromRect(in WindowApi.Rect rect, uint flags);

    [LibraryImport("user32.dll")]
    public static partial nint MonitorFromPoint(WindowApi.Point point, uint flags);

    [LibraryImport("user32.dll")]
    public static partial nint MonitorFromWindow(nint window, uint flags);

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvStdcall)])]
    private static unsafe int Collect(nint monitor, nint context, WindowApi.Rect* bounds, nint list)
    {
        ((List<nint>)GCHandle.FromIntPtr(list).Target!).Add(monitor);
        return 1;
    }

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static unsafe partial bool EnumDisplayMonitors(nint context, WindowApi.Rect* clip,
        delegate* unmanaged[Stdcall]<nint, nint, WindowApi.Rect*, nint, int> callback, nint parameter);

    [LibraryImport("user32.dll", EntryPoint = "GetMonitorInfoW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetMonitorInfoW(nint monitor, ref MonitorInfo info);

    [LibraryImport("shcore.dll")]
    private static partial int GetDpiForMonitor(nint monitor, int type, out uint dpiX, out uint dpiY);

    /// <summary>MONITORINFOEXW: bounds and work area in desktop pixels, and the GDI device name.</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public unsafe struct MonitorInfo
    {
        public uint Size;
        public WindowApi.Rect Monitor;
        public WindowApi.Rect Work;
        public uint Flags;
        public fixed char DeviceName[32];
    }
}
