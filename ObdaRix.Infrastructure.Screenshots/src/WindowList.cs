using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using static ObdaRix.Infrastructure.Interop.WindowApi;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>The windows on the screen, front to back, each at the frame Windows draws it in.</summary>
internal static class WindowList
{
    public static IReadOnlyList<WindowFrame> Read()
    {
        var windows = new List<WindowFrame>();
        foreach (var window in TopLevelWindows.Read())
        {
            // Hidden, minimized, desktop, tool and cloaked windows are left out.
            if (!IsCapturable(window)) continue;                 // Windows the user can look at.

            // Windows with no frame or a zero width or height are dropped.
            if (TopLevelWindows.Frame(window) is { Width: > 0, Height: > 0 } frame)
                windows.Add(new(window, frame));
        }

        return windows;
    }

    /// <summary>Might this be something the user could look at?</summary>
    /// <remarks>The desktop's own windows are left out.</remarks>
    /// <param name="window">A window.</param>
    private static bool IsCapturable(nint window)
    {
        var visible = IsWindowVisible(window) && !IsIconic(window);
        if (visible)
        {
            var className = TopLevelWindows.ClassName(window);
            // Progman and WorkerW are the desktop's own windows, which hold its background and
            // icons.
            visible = className is not "Progman" and not "WorkerW";
        }

        return visible && (GetWindowLongPtr(window, -20) & 0x00000080L) == 0               // WS_EX_TOOLWINDOW: tool windows are left out.
                       && !TopLevelWindows.IsCloaked(window);                               // Cloaked windows are not drawn.
    }
}
