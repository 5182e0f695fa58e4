using System.Runtime.CompilerServices;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Inline array equivalent of IDD_MODE Modes[MAX_MODES()] from IDD.h.
/// <para>MAX_MODES() = 32</para>
/// <para>sizeof(IDD_MODE) = 12</para>
/// <para>sizeof(Modes) = 384</para>
/// </summary>
[InlineArray(32)]
struct IddModes
{
    /// <summary>
    /// InlineArray repeats this field 32 times in place, so 32 × 12 = 384 bytes sit inline in
    /// IddAddMonitor.
    /// </summary>
    private IddMode first;
}
