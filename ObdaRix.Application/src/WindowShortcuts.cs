namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>
/// Moving windows between the screens the monitors wear, used by Windows shortcut
/// rows. One closing list is read before each moving, already ordered for that
/// monitor, so nothing has to open a list to know where a window would go.
/// </summary>
internal sealed class WindowShortcuts
{
    private readonly IForegroundWindows windows;
    private readonly IMonitorAreas monitors;

    public WindowShortcuts(IForegroundWindows windows, IMonitorAreas monitors)
        => (this.windows, this.monitors) = (windows, monitors);

    /// <summary>
    /// Move a window to the monitor that way round. A windowed window keeps its
    /// size and sits where it did within the new monitor's work area; a full
    /// screen one stays full screen, on whatever monitor it covers there.
    /// </summary>
    /// <param name="named">the window to move, shortcuts work from any row; none, the foreground one.</param>
    public (WindowShortcutOutcome Result, string Detail) Move(MoveDirection direction, IntPtr? named)
    {
        if (WindowPlacing.Target(windows, named, out var failure) is not { } window)
            return (WindowShortcutOutcome.CannotMove, $"not moved: {failure}");

        // Monitors are read on every press, so a monitor plugged in or removed since the last
        // shortcut is seen.
        var areas = monitors.Read();
        if (WindowGeometry.MonitorOf(window.Frame, areas) is not { } on
            || NeighbourMonitor.Next(on, direction, areas) is not { } to)
            return (WindowShortcutOutcome.NoScreenThatWay, "no monitor that way");

        // A full screen window is sent to the whole bounds of the next monitor, not its work area,
        // so it still covers the taskbar there.
        if (WindowPlacing.IsFullScreen(window, on))
            return WindowPlacing.Place(windows, window.Handle, window.Frame, to.Bounds, to.Bounds) is not null
                ? (WindowShortcutOutcome.Moved, "full screen moved")
                : (WindowShortcutOutcome.CannotMove, "full screen not moved: refused");

        // The shift is worked out between the two monitors from the frame the window had before,
        // relative to where it was on its own monitor.
        if (WindowPlacing.PlaceUnmaximised(windows, window,
                frame => WindowGeometry.Shifted(frame, on, to), to.WorkArea, out var reason) is null)
            return (WindowShortcutOutcome.CannotMove, "not moved: " + reason);

        // Only a window that was maximised needs maximising again once its restored frame is on
        // the new monitor.
        if (!window.IsMaximised)
            return (WindowShortcutOutcome.Moved, "moved");

        // Maximised windows are restored, then put back so: the move cannot be left
        // only half made when they re-maximised on the monitor they had left.
        return windows.Maximise(window.Handle)
            ? (WindowShortcutOutcome.Moved, "moved maximised")
            : (WindowShortcutOutcome.Moved, "moved; not maximised again");
    }
}
