using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Lets Windows' menus follow the app's theme, before any of them opens.
/// </summary>
/// <remarks>
/// Undocumented calls into uxtheme.dll: the two imports name its unnamed ordinals 135 and 136. A missing
/// entry point or library is remembered, so later calls do nothing and the menus simply stay light.
/// </remarks>
public sealed partial class NativeMenuTheme
{
    private ILog log;
    private bool isMissing;

    // PreferredAppMode.AllowDark by its value: menus follow the app rather than forcing either colour.
    private const int AllowDark = 1;

    public NativeMenuTheme(ILog log)
    {
        this.log = log;
    }

    /*
     * Asked before any menu opens, because menus take their colours when they are first made. AllowDark rather than forcing dark,
     * so the menus follow the app's own theme.
     */
    public void FollowAppsTheme() => Call(static () =>
    {
        // The returned previous mode is not needed and is ignored.
        SetPreferredAppMode(AllowDark);
    });

    /// <summary>
    /// Lets menus that already took their colours pick up a changed theme.
    /// </summary>
    public void Refresh() => Call(FlushMenuThemes);

    private void Call(Action call)
    {
        if (isMissing)
        {
            return;
        }

        try
        {
            call();
        }
        catch (Exception fault) when (fault is EntryPointNotFoundException or DllNotFoundException)
        {
            // Not synchronized; a race here costs at most one more failing call and a second
            // warning.
            isMissing = true;

            log.Write(
                LogLevel.Warning,
                "theme",
                $"Windows offers no dark menus ({fault.GetType().Name}); native menus stay light");
        }
    }

    /// <summary>
    /// Ordinals have no names to check, so a build where 135 means something else would not be
    /// caught here.
    /// </summary>
    [LibraryImport("uxtheme.dll", EntryPoint = "#135")]
    private static partial int SetPreferredAppMode(int mode);

    [LibraryImport("uxtheme.dll", EntryPoint = "#136")]
    private static partial void FlushMenuThemes();
}
