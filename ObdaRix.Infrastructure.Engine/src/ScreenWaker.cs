using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>
/// Lights this PC's screens when a display asks (the App's and the Host's sessions): the
/// display-required request Windows answers by turning them on.
/// </summary>
public sealed partial class ScreenWaker(ILog log) : IScreenWaker
{
    private const uint DisplayRequired = 0x00000002;   // ES_DISPLAY_REQUIRED

    public void LightScreens()
    {
        // Without ES_CONTINUOUS the request only resets the display's idle timer once.
        if (SetThreadExecutionState(DisplayRequired) == 0)
            log.Write(LogLevel.Warning, "power", "Windows did not light the screens");
    }

    [LibraryImport("kernel32.dll")]
    private static partial uint SetThreadExecutionState(uint esFlags);
}
