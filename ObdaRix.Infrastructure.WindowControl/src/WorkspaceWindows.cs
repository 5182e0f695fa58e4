using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// The windows a workspace is made of, read and put back: each app window with who it is, its
/// virtual desktop and its normal frame; the screens it can go on; and the placing itself,
/// through <see cref="ForegroundWindows"/> with its elevated fallback.
/// </summary>
/// <param name="virtualMonitors">This app's virtual monitors, to name the screens that are one.</param>
public sealed partial class WorkspaceWindows(IElevatedWindowPlacer elevated, Func<IReadOnlyList<VirtualMonitor>> virtualMonitors)
    : IWorkspaceWindows
{
    /// <summary>MONITOR_DEFAULTTONEAREST.</summary>
    private const uint Nearest = 2;
    /// <summary>SWP_NOSIZE | SWP_NOMOVE | SWP_NOACTIVATE.</summary>
    private const uint ZOrderOnly = 0x1 | 0x2 | 0x10;

    private readonly ForegroundWindows windows = new(elevated);
    private readonly AppIdentities identities = new();
    private readonly Lazy<IVirtualDesktopManager> desktops =
        new(() => ComObjects.Create<IVirtualDesktopManager>(in VirtualDesktops.ManagerClass));

    /// <summary>
    /// The app windows front to back, on every virtual desktop. A window the window manager
    /// hides on the current desktop is not one the user has.
    /// </summary>
    public IReadOnlyList<OpenWindow> Read()
    {
        uint own = (uint)Environment.ProcessId;
        var open = new List<OpenWindow>();
        foreach (nint window in TopLevelWindows.Read())
        {
            WindowFacts facts = ForegroundWindows.Facts(window);
            if (!IsAppWindow(facts, own) || identities.Of(window, facts.ProcessId) is not { } app) continue;
            Guid? desktop = desktops.Value.GetWindowDesktopId(window, out Guid id) == 0 && id != Guid.Empty ? id : null;
            bool current = desktops.Value.IsWindowOnCurrentVirtualDesktop(window, out int on) == 0 && on != 0;
            if (facts.IsCloaked && current) continue;
            bool maximised = Native.User32.IsZoomed(window);
            if (NormalFrame(window, facts.IsMinimised || maximised) is not { } frame) continue;
            open.Add(new OpenWindow(window, app, Title(window), desktop, current, facts.IsMinimised, maximised, frame));
        }

        return open;
    }

    /// <summary>Every monitor with its work area, device path and name; this app's virtual ones carry their id.</summary>
    public IReadOnlyList<WorkspaceScreen> Screens()
    {
        IReadOnlyList<DisplayTarget> targets = DisplayTargets.Active();
        IReadOnlyList<VirtualMonitor> ours = virtualMonitors();
        var screens = new List<WorkspaceScreen>();
        foreach (var (_, info, dpi) in MonitorList.Read())
        {
            string device = GdiName(info);
            DisplayTarget? target = targets.Where(target => target.GdiName == device).Cast<DisplayTarget?>().FirstOrDefault();
            VirtualMonitorId? monitor = target is { } found
                ? ours.FirstOrDefault(virtualMonitor => virtualMonitor.Output.Adapter.Luid == found.Adapter
                    && virtualMonitor.Output.TargetId == found.TargetId)?.Id
                : null;
            // Without a target's own path and name, the GDI name stands in for both.
            screens.Add(new WorkspaceScreen(MonitorAreas.Of(info, dpi), monitor,
                target is { DevicePath.Length: > 0 } path ? path.DevicePath : device,
                target is { FriendlyName.Length: > 0 } named ? named.FriendlyName : device.TrimStart('\\', '.')));
        }

        return screens;
    }

    /// <summary>Brings the window out of minimised or maximised, gives it the frame, and maximises it again when asked.</summary>
    public bool Place(nint window, DesktopRect normalFrame, bool maximised)
    {
        if ((WindowApi.IsIconic(window) || Native.User32.IsZoomed(window)) && windows.Restore(window) is null)
            return false;
        if (windows.SetFrame(window, normalFrame) is null) return false;
        return !maximised || windows.Maximise(window);
    }

    /// <summary>To the top of the z-order, without taking the keyboard.</summary>
    public void Raise(nint window) => WindowApi.SetWindowPos(window, 0, 0, 0, 0, 0, ZOrderOnly);

    /// <summary>False when Windows kept another window in front; a window on another desktop switches to it.</summary>
    public bool Focus(nint window) => SetForegroundWindow(window);

    /// <summary>Moves our own window onto the desktop the user is on, taking its id from a window already there.</summary>
    public void MoveToCurrentDesktop(nint ownWindow)
    {
        if (desktops.Value.IsWindowOnCurrentVirtualDesktop(ownWindow, out int on) == 0 && on != 0) return;
        foreach (nint window in TopLevelWindows.Read())
        {
            if (window == ownWindow || !WindowApi.IsWindowVisible(window)) continue;
            if (desktops.Value.IsWindowOnCurrentVirtualDesktop(window, out int here) == 0 && here != 0
                && desktops.Value.GetWindowDesktopId(window, out Guid id) == 0 && id != Guid.Empty)
            {
                desktops.Value.MoveWindowToDesktop(ownWindow, in id);
                return;
            }
        }
    }

    /// <summary>
    /// A window the user works in: shown (minimised counts), with an area, not this app's, not a
    /// tool or floating window, and not the desktop or taskbar.
    /// </summary>
    internal static bool IsAppWindow(WindowFacts window, uint ownProcess) =>
        window.IsVisible && window.HasArea && window.ProcessId != ownProcess
        && (window.ExtendedStyle & (MenuTargets.NoActivateStyle | MenuTargets.ToolWindowStyle)) == 0
        && !MenuTargets.IsShell(window.ClassName);

    /// <summary>
    /// A frame Windows keeps in workspace coordinates, on the screen: they count from the work
    /// area's corner, so a taskbar along the left or top of the monitor moves them by its size.
    /// </summary>
    internal static DesktopRect OnScreen(DesktopRect workspace, MonitorArea monitor) => workspace with
    {
        X = workspace.X + monitor.WorkArea.X - monitor.Bounds.X,
        Y = workspace.Y + monitor.WorkArea.Y - monitor.Bounds.Y,
    };

    /// <summary>
    /// The frame the window has when neither minimised nor maximised: the one it shows, or, for a
    /// window that is either, the one Windows keeps for its restore.
    /// </summary>
    private static DesktopRect? NormalFrame(nint window, bool minimisedOrMaximised)
    {
        if (!minimisedOrMaximised) return ForegroundWindows.VisibleFrame(window);
        var placement = new Placement { Length = (uint)Marshal.SizeOf<Placement>() };
        if (!GetWindowPlacement(window, ref placement)
            || !MonitorList.TryInfo(MonitorList.MonitorFromWindow(window, Nearest), out var info))
            return null;
        var normal = placement.Normal;
        return OnScreen(new DesktopRect(normal.Left, normal.Top, normal.Right - normal.Left, normal.Bottom - normal.Top),
            MonitorAreas.Of(info, 0));
    }

    private static unsafe string GdiName(MonitorList.MonitorInfo info) => new(info.DeviceName);

    private static unsafe string Title(nint window)
    {
        char* title = stackalloc char[512];
        int length = GetWindowTextW(window, title, 512);
        return new string(title, 0, Math.Max(length, 0));
    }

    /// <summary>WINDOWPLACEMENT.</summary>
    private struct Placement
    {
        public uint Length, Flags, ShowCommand;
        public int MinX, MinY, MaxX, MaxY;
        public Bounds Normal;
    }

    /// <summary>RECT.</summary>
    private struct Bounds
    {
        public int Left, Top, Right, Bottom;
    }

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetWindowPlacement(nint window, ref Placement placement);

    [LibraryImport("user32.dll")]
    private static unsafe partial int GetWindowTextW(nint window, char* text, int maxCount);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetForegroundWindow(nint window);
}
