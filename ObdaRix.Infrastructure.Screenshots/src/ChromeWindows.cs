using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>
/// The window styles the capture, pin and recording windows are given: kept out of captures,
/// frameless, never taking the keyboard, letting clicks through.
/// </summary>
public sealed partial class ChromeWindows(ILog log) : IChromeWindows
{
    private const int Style = -16, ExtendedStyle = -20;
    /// <summary>WS_CAPTION | WS_THICKFRAME | WS_SYSMENU | WS_MINIMIZEBOX | WS_MAXIMIZEBOX, and WS_POPUP.</summary>
    private const long Frame = 0x00C00000 | 0x00040000 | 0x00080000 | 0x00020000 | 0x00010000, Popup = 0x80000000;
    /// <summary>WS_EX_NOACTIVATE, WS_EX_TRANSPARENT and WS_EX_LAYERED.</summary>
    private const long NoActivate = 0x08000000, Transparent = 0x00000020, Layered = 0x00080000;
    /// <summary>WDA_NONE and WDA_EXCLUDEFROMCAPTURE.</summary>
    private const uint Captured = 0x0, ExcludedFromCapture = 0x11;
    /// <summary>SWP_NOSIZE | SWP_NOMOVE | SWP_NOZORDER | SWP_NOACTIVATE | SWP_FRAMECHANGED.</summary>
    private const uint RestyleOnly = 0x1 | 0x2 | 0x4 | 0x10 | 0x20;
    /// <summary>DWMWA_WINDOW_CORNER_PREFERENCE, with DWMWCP_DONOTROUND and DWMWCP_ROUND.</summary>
    private const uint CornerPreference = 33;
    private const int SquareCorners = 1, RoundCorners = 2;
    /// <summary>LWA_ALPHA.</summary>
    private const uint Alpha = 0x2;

    /// <summary>
    /// Keeps the window out of every capture and recording, or lets it be captured again. False
    /// when Windows refused, which is logged.
    /// </summary>
    public static bool Exclude(ILog log, nint window, bool excluded)
    {
        if (SetWindowDisplayAffinity(window, excluded ? ExcludedFromCapture : Captured)) return true;
        log.Write(LogLevel.Warning, "screenshots",
            $"A window could not be {(excluded ? "kept out of" : "let back into")} captures: error {Marshal.GetLastPInvokeError()}");
        return false;
    }

    public void ExcludeFromCaptures(nint window, bool excluded) => Exclude(log, window, excluded);

    public unsafe void MakeFrameless(nint window, bool rounded)
    {
        long style = WindowApi.GetWindowLongPtr(window, Style);
        WindowApi.SetWindowLongPtr(window, Style, (nint)((style & ~Frame) | Popup));
        int corners = rounded ? RoundCorners : SquareCorners;
        _ = DwmSetWindowAttribute(window, CornerPreference, &corners, sizeof(int));
        // The frame is only recomputed once the window is told its styles changed.
        WindowApi.SetWindowPos(window, 0, 0, 0, 0, 0, RestyleOnly);
    }

    public void KeepInactive(nint window) =>
        WindowApi.SetWindowLongPtr(window, ExtendedStyle, (nint)(WindowApi.GetWindowLongPtr(window, ExtendedStyle) | NoActivate));

    public void PassClicksThrough(nint window)
    {
        WindowApi.SetWindowLongPtr(window, ExtendedStyle,
            (nint)(WindowApi.GetWindowLongPtr(window, ExtendedStyle) | Transparent | Layered));
        // A layered window shows nothing until it is given its opacity: fully opaque.
        SetLayeredWindowAttributes(window, 0, 255, Alpha);
    }

    public bool BringToFront(nint window) => SetForegroundWindow(window);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetWindowDisplayAffinity(nint window, uint affinity);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetLayeredWindowAttributes(nint window, uint key, byte alpha, uint flags);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetForegroundWindow(nint window);

    [LibraryImport("dwmapi.dll")]
    private static unsafe partial int DwmSetWindowAttribute(nint window, uint attribute, void* value, uint size);
}
