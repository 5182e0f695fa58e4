using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

internal static partial class DisplayTargets
{
    /// <summary>
    /// DISPLAYCONFIG_MODE_INFO. No mode is read here, so no field is declared; Size = 64 keeps the
    /// array stride matching the native mode records QueryDisplayConfig fills.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)]
    private struct DisplayMode
    {
    }
}
