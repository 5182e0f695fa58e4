namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>
/// What the snapping, moving and its undo shortcuts each do, once a window has been picked
/// and its monitor found. The shortcuts differ only in where the window goes, never in how.
/// </summary>
internal static class WindowPlacing
{
    /// <summary>
    /// The window a shortcut acts on. `named` is a shortcut row's, shortcuts work from any row;
    /// none, the foreground window is remembered from the moment before a menu opens its list.
    /// </summary>
    public static ForegroundWindow? Target(IForegroundWindows windows, IntPtr? named,
                                           out WindowRefusal refusal)
        => named is { } handle ? windows.Read(handle, out refusal) : windows.Focused(out refusal);

    /// <summary>A borderless window on a monitor that close to that monitor's own bounds.</summary>
    public static bool IsFullScreen(ForegroundWindow window, MonitorArea monitor)
        => window.IsBorderless && WindowGeometry.IsClose(window.Frame, monitor.Bounds);

    /// <summary>
    /// Move or snap a window that has its own frame. A maximised window keeps nothing but its
    /// restored frame, and is put back again once it has been placed; the frame a restore would
    /// have given is returned to the caller too, so that further placings start from it rather
    /// than from the size the window had been maximised at.
    /// </summary>
    public static Placement? PlaceUnmaximised(IForegroundWindows windows, ForegroundWindow window,
                                              Func<DesktopRect, DesktopRect> wanted, DesktopRect area,
                                              out string refusal)
    {
        var before = window.Frame;
        if (window.IsMaximised)
        {
            if (windows.Restore(window.Handle) is not { } restored)
            {
                refusal = "stayed maximised";
                return null;
            }
            before = restored;
        }

        // The wanted frame is worked out from the restored frame, not the maximised one, so a move
        // or snap keeps the size the window normally has.
        if (Place(windows, window.Handle, before, wanted(before), area) is not { } after)
        {
            // A maximised window has already been restored by now; maximising it again leaves a
            // refused placing where the shortcut found it.
            if (window.IsMaximised) windows.Maximise(window.Handle);
            refusal = "refused";
            return null;
        }

        // An empty refusal goes with every placing that succeeded; callers only read it when null
        // comes back.
        refusal = "";
        return new Placement(before, after);
    }

    /// <summary>
    /// Set a window's frame and say what it was set to. A window too big for its new frame minimum
    /// is given that presently: asked for its actual size, then kept entirely on the monitor.
    /// Nothing is placed and whatever it was left at is left alone, when the frame does not open to
    /// what it now is, so a second pressing does not lose the frame it remembered or the fit beside
    /// it a sideways pressing found. `before` is that frame, it is here and above because HWNDs are
    /// recycled, so what the stored frame is compared against has to be read then, not earlier.
    /// </summary>
    public static DesktopRect? Place(IForegroundWindows windows, IntPtr window, DesktopRect before,
                                     DesktopRect wanted, DesktopRect area)
    {
        if (windows.SetFrame(window, wanted) is not { } opened) return null;

        var accepted = WindowGeometry.HasSize(opened, wanted);
        // A window that kept a larger minimum size is given its own size at the wanted corner,
        // then clamped into the area so none of it hangs off the monitor.
        var destination = accepted ? wanted : WindowGeometry.Clamp(opened with { X = wanted.X, Y = wanted.Y }, area);
        // The window stayed at the frame it started from while the frame it should reach differs,
        // so the setting did not take; nothing is reported placed and the remembered frame is
        // kept.
        if (WindowGeometry.IsClose(opened, before) && !WindowGeometry.IsClose(destination, before))
            return null;

        // A second setting is made only when the size was refused and the clamped frame differs
        // from where the window opened; if that setting fails, where it opened is still returned.
        return !accepted && !WindowGeometry.IsClose(destination, opened)
            ? windows.SetFrame(window, destination) ?? opened
            : opened;
    }
}
