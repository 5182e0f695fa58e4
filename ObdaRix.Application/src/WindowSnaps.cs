namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>
/// Snapping and its undo, used by Windows shortcut rows. One list of shortcuts holds a step
/// and its undo; the step belonging to the click is read from the window as it stands, so
/// nothing has to keep a history of what a button did.
/// </summary>
internal sealed class WindowSnaps
{
    private readonly IForegroundWindows windows;
    private readonly IMonitorAreas monitors;

    /// <summary>
    /// What each snapping left a window at, by handle.
    /// </summary>
    private readonly SnapHistory history;

    public WindowSnaps(IForegroundWindows windows, IMonitorAreas monitors)
    {
        (this.windows, this.monitors) = (windows, monitors);
        // Each instance keeps its own history, so undo only sees snaps made through this same
        // instance.
        history = new SnapHistory();
    }

    /// <summary>
    /// Snap a window to part of the monitor it is on, or put it back where it was.
    /// </summary>
    /// <param name="named">the window to snap, shortcuts work from any row; none, the foreground one.</param>
    public (WindowSnapOutcome Result, string Detail) Snap(SnapPosition position, IntPtr? named)
    {
        if (WindowPlacing.Target(windows, named, out var failure) is not { } window)
            return (WindowSnapOutcome.CannotMove, $"not snapped: {failure}");

        if (WindowGeometry.MonitorOf(window.Frame, monitors.Read()) is not { } on)
            return (WindowSnapOutcome.CannotMove, "not snapped: on no monitor");

        // Full screen windows are left alone, since any snap frame would shrink them to the work
        // area.
        if (WindowPlacing.IsFullScreen(window, on))
            return (WindowSnapOutcome.CannotMove, "not snapped: full screen");

        var area = on.WorkArea;
        // Restore is handled before any snap frame is worked out, since it goes back to a
        // remembered frame instead.
        if (position == SnapPosition.Back) return Return(window, area);

        var snapped = SnapGeometry.Frame(position, area);

        // A window of fixed size keeps its own size and is centred on the snap,
        // kept inside the work area; any other window takes the snap's frame.
        Func<DesktopRect, DesktopRect> wanted = window.IsFixedSize
            ? frame => SnapGeometry.Centred(frame, snapped, area)
            : _ => snapped;

        if (WindowPlacing.PlaceUnmaximised(windows, window, wanted, area, out var reason) is not { } placed)
            return (WindowSnapOutcome.CannotMove, "not snapped: " + reason);

        // Recorded only after a placing succeeded, with the restored frame as the one to go back
        // to and whether the window had been maximised.
        history.Record(window.Handle, placed.Before, placed.After, window.IsMaximised);

        return (WindowSnapOutcome.Snapped, "snapped");
    }

    /// <summary>
    /// Put a window back where snapping found it, when that is where it is now.
    /// </summary>
    private (WindowSnapOutcome Result, string Detail) Return(ForegroundWindow window, DesktopRect area)
    {
        // The record is taken only when the window is still at the frame the snap left it, so a
        // window moved or resized since, or a recycled handle, is not put back.
        if (history.Take(window.Handle, window.Frame) is not { } record)
            return (WindowSnapOutcome.NoEarlierFrame, "no earlier frame");

        // Clamped to the monitor and work area it wants, so the window is put back fully on
        // screen rather than wherever its frame belonged on a monitor it has since left.
        var earlier = WindowGeometry.Clamp(record.Before, area);
        // Even a put back goes through the same placing, so a maximised window is restored first
        // and a refused frame is left as it stands.
        if (WindowPlacing.PlaceUnmaximised(windows, window, _ => earlier, area, out var failure) is null)
            return (WindowSnapOutcome.CannotMove, "not put back: " + failure);

        // A maximised window was restored, so it is put back again now it is where it was.
        return record.WasMaximised && !windows.Maximise(window.Handle)
            ? (WindowSnapOutcome.Snapped, "put back; not maximised again")
            : (WindowSnapOutcome.Snapped, "put back");
    }
}
