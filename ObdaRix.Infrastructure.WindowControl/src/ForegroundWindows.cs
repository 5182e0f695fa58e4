/*
 * Reads and repositions top-level windows, working in visible-frame coordinates from
 * TopLevelWindows.Frame and falling back to the raw window rectangle when that is missing. Read
 * sorts a handle into either a ForegroundWindow or a WindowRefusal. SetFrame, Restore and Maximise
 * first try Win32 directly. Only when Win32 reports access denied do they hand the request to the
 * elevated placer and poll briefly for its effect. Outer turns a wanted visible frame into the
 * outer rectangle that SetWindowPos takes.
 */
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using Native = ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Finds and places ordinary top-level windows through Win32, falling back to an elevated helper.
/// </summary>
public sealed class ForegroundWindows : IForegroundWindows
{
    private const int AccessDenied = 5;
    /// <summary>
    /// With 10 ms steps, a wait does at most 25 sleeps and then gives up without error.
    /// </summary>
    private const int HelperWaitMs = 250;
    private const int HelperPollMs = 10;
    private const uint Placement = 532u;
    /// <summary>
    /// Consulted only after a direct Win32 call fails with access denied; the code waits for its
    /// effect only when its Try methods return true.
    /// </summary>
    private IElevatedWindowPlacer elevatedPlacer;

    public ForegroundWindows(IElevatedWindowPlacer elevated)
    {
        elevatedPlacer = elevated;
    }

    public ForegroundWindow? Focused(out WindowRefusal refusal)
    {
        var foreground = Native.User32.GetForegroundWindow();
        return Read(Native.User32.GetAncestor(foreground, 2u), out refusal);
    }

    public nint MenuTarget()
    {
        // Picks the first window in the order TopLevelWindows.Read yields that passes
        // MenuTargets.IsCandidate and belongs to another process, or 0 when none qualifies.
        return MenuTargets.First(TopLevelWindows.Read().Select(Facts), (uint)Environment.ProcessId);
    }

    public ForegroundWindow? Read(nint window, out WindowRefusal refusal)
    {
        // Checks run in order, and the first match gives the refusal. A shell window counts as
        // Desktop even when hidden or minimised.
        WindowRefusal? rule = window == 0 || !WindowApi.IsWindow(window)
            ? WindowRefusal.NoWindow
            : MenuTargets.IsShell(TopLevelWindows.ClassName(window))
                ? WindowRefusal.Desktop
                : !WindowApi.IsWindowVisible(window) || TopLevelWindows.IsCloaked(window)
                    ? WindowRefusal.Hidden
                    : !WindowApi.IsIconic(window)
                        ? null
                        : WindowRefusal.Minimised;
        // A window passing every check still yields null when no frame can be read; refusal then
        // holds the enum's zero value, as it does on success.
        if (rule is null && VisibleFrame(window) is { } frame)
        {
            refusal = 0;
            var style = WindowApi.GetWindowLongPtr(window, -16);
            // WS_CAPTION and WS_THICKFRAME bits of GWL_STYLE. A captioned window without a sizing
            // border is flagged IsFixedSize; one with neither is flagged IsBorderless.
            var hasCaption = (style & 0x00C00000L) != 0;
            var resize = (style & 0x00040000L) != 0;
            return new ForegroundWindow(window, frame, Native.User32.IsZoomed(window),
                IsBorderless: !hasCaption && !resize, IsFixedSize: hasCaption && !resize);
        }
        refusal = rule ?? 0;
        return null;
    }

    public DesktopRect? SetFrame(nint window, DesktopRect frame)
    {
        // The frame is read back only if the first Set succeeded, so a failed or unreadable
        // placement returns null.
        if ((Set(window, frame) ? VisibleFrame(window) : null) is not { } applied)
        {
            return null;
        }
        // When the applied frame lacks the requested size, placement is tried exactly once more
        // and the re-read frame, possibly null, is returned; otherwise the first result stands.
        return !WindowGeometry.HasSize(applied, frame) && Set(window, frame)
            ? VisibleFrame(window)
            : applied;
    }

    public DesktopRect? Restore(nint window)
    {
        Native.User32.ShowWindow(window, 9);
        // The helper is asked only if the window is still maximised and a probe shows access
        // denied; null is returned when the window stays maximised after up to 250 ms of polling.
        if (Native.User32.IsZoomed(window) && IsOutOfReach(window) && elevatedPlacer.TryShow(window, false))
        {
            AwaitHelper(() => !Native.User32.IsZoomed(window));
        }
        return Native.User32.IsZoomed(window) ? null : VisibleFrame(window);
    }

    public bool Maximise(nint window)
    {
        Native.User32.ShowWindow(window, 3);
        // Works like Restore in reverse: the helper is asked only when the direct call left the
        // window unmaximised and access is denied, and the return reports the final zoomed state.
        if (!Native.User32.IsZoomed(window) && IsOutOfReach(window) && elevatedPlacer.TryShow(window, true))
        {
            AwaitHelper(() => Native.User32.IsZoomed(window));
        }
        return Native.User32.IsZoomed(window);
    }

    internal static DesktopRect? Outer(nint window, DesktopRect frame)
    {
        // Widens the wanted frame by the gap between the outer and visible rectangles on each
        // side. Example: visible 108..908 and outer 100..916, with frame X=200 and width 800, give
        // X=200-108+100=192 and width 800+8+8=816. Null when either rectangle can't be read.
        return Native.User32.GetWindowRect(window, out var outer) &&
               VisibleFrame(window) is { } visible
            ? new DesktopRect(frame.X - visible.X + outer.Left, frame.Y - visible.Y + outer.Top,
                frame.Width + visible.X - outer.Left + outer.Right - visible.Right,
                frame.Height + visible.Y - outer.Top + outer.Bottom - visible.Bottom)
            : null;
    }

    internal static DesktopRect? VisibleFrame(nint window)
    {
        // Prefers TopLevelWindows.Frame and falls back to the whole window rectangle, so a frame
        // is returned whenever GetWindowRect succeeds.
        var frame = TopLevelWindows.Frame(window);
        return frame is not null
            ? frame
            : Native.User32.GetWindowRect(window, out var outer) ? outer.Desktop : null;
    }

    private bool Set(nint window, DesktopRect frame)
    {
        // The current visible frame is kept so the helper's effect can be detected as a change
        // from it.
        if (VisibleFrame(window) is not { } visible || Outer(window, frame) is not { } outer)
        {
            return false;
        }
        if (WindowApi.SetWindowPos(window, 0, outer.X, outer.Y, outer.Width, outer.Height, Placement))
        {
            return true;
        }
        // Only access-denied errors go to the helper; any other failure, or a refused request,
        // reports false.
        if (Marshal.GetLastPInvokeError() != AccessDenied || !elevatedPlacer.TrySetBounds(window, outer))
        {
            return false;
        }
        // Returns true once the helper accepted, even if the frame didn't change within the wait;
        // a frame that can no longer be read also ends the wait.
        AwaitHelper(() => VisibleFrame(window) is not { } now || now != visible);
        return true;
    }

    private static bool IsOutOfReach(nint window)
    {
        // Probes with the usual flags plus 0x0003 and zero coordinates; only a failure whose last
        // error is access denied counts, so other failures leave the helper unused.
        return !WindowApi.SetWindowPos(window, 0, 0, 0, 0, 0, Placement | 0x0003u) &&
               Marshal.GetLastPInvokeError() == AccessDenied;
    }

    private static void AwaitHelper(Func<bool> placed)
    {
        for (var waited = 0; waited < HelperWaitMs && !placed(); waited += HelperPollMs)
        {
            Thread.Sleep(HelperPollMs);
        }
    }

    /// <summary>
    /// Gathers what IsCandidate filters on: the value at index -20 is tested against its
    /// extended-style bits, and HasArea needs a readable frame with positive width and height.
    /// </summary>
    internal static WindowFacts Facts(nint window)
    {
        Native.User32.GetWindowThreadProcessId(window, out var process);
        return new WindowFacts(window, TopLevelWindows.ClassName(window), process,
            WindowApi.IsWindowVisible(window), WindowApi.IsIconic(window), TopLevelWindows.IsCloaked(window),
            WindowApi.GetWindowLongPtr(window, -20), VisibleFrame(window) is { Width: > 0, Height: > 0 });
    }
}
