using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The foreground window as the controller describes it (value equality): its handle,
/// its frame in desktop space, and its presentation (INV-WS-04, -09, -15). Everything
/// about the OS is Infrastructure's job; the decisions are made from these fields.
/// </summary>
/// <param name="Handle">The window's OS handle.</param>
/// <param name="Frame">The window's frame, in desktop space.</param>
/// <param name="IsMaximised">The window is currently maximised.</param>
/// <param name="IsBorderless">The window or its process is borderless (title bar not drawn over its client area) (INV-WS-09).</param>
/// <param name="IsFixedSize">The window cannot be resized — a dialog or tool window (INV-WS-15).</param>
public sealed record ForegroundWindow(
    nint Handle,
    DesktopRect Frame,
    bool IsMaximised,
    bool IsBorderless,
    bool IsFixedSize = false);
