using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>The desktop window manager (dwmapi.h).</summary>
internal static partial class Dwm
{
    /// <summary>DwmFlush: waits until the compositor has drawn what has changed so far.</summary>
    [LibraryImport("dwmapi.dll", EntryPoint = "DwmFlush")]
    public static partial int Flush();
}
