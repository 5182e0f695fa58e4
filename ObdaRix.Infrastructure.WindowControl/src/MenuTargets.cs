/*
 * Chooses which top-level window a menu acts on, using a snapshot of per-window facts. Shell
 * windows are recognised by class name. A candidate must be visible, neither minimised nor
 * cloaked, have area, belong to another process and carry neither the tool nor the no-activate
 * extended style.
 */
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.WindowControl;

internal readonly record struct WindowFacts(nint Handle,  string ClassName,  uint ProcessId,
    bool IsVisible,  bool IsMinimised,  bool IsCloaked,  long ExtendedStyle,  bool HasArea);

internal static class MenuTargets
{
    /// <remarks>
    /// WS_EX_TOOLWINDOW stays hidden from Alt-Tab; WS_EX_NOACTIVATE is a floating tool.
    /// </remarks>
    public const long ToolWindowStyle = 0x00000080L;
    public const long NoActivateStyle = 0x08000000L;
    private static readonly string[] ShellClasses =
    [
        "Progman", "WorkerW", "Shell_TrayWnd", "Shell_SecondaryTrayWnd", "NotifyIconOverflowWindow",
        "TopLevelWindowForOverflowXamlIsland",
    ];

    public static bool IsShell(string className)
    {
        return ShellClasses.Contains(className);
    }

    public static nint First(IEnumerable<WindowFacts> zOrder, uint ownProcess)
    {
        // Order decides: the earliest qualifying entry wins, and the default struct's Handle, 0,
        // is returned when none qualifies.
        return zOrder.FirstOrDefault(window => IsCandidate(window, ownProcess)).Handle;
    }

    public static bool IsCandidate(WindowFacts window, uint ownProcess)
    {
        // Every condition must hold; a window with either extended-style bit set or a shell class
        // name is skipped even when visible.
        return window.IsVisible && !window.IsMinimised && !window.IsCloaked && window.HasArea &&
               window.ProcessId != ownProcess && (window.ExtendedStyle & NoActivateStyle) == 0 &&
               (window.ExtendedStyle & ToolWindowStyle) == 0 && !IsShell(window.ClassName);
    }
}
