/*
 * Holds the capabilities the driver reports: contract and IddCx versions, a monitor limit, flags
 * and the render adapter's LUID.
 */
using static ObdaRix.Infrastructure.Driver.Native.WinDriver;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors GetIddCaps from IDD.h
/// </summary>
struct IddCaps
{
    public uint StructSize;
    public uint ContractVersion;
    public uint IddcxVersion;
    public uint MaxMonitors;
    public uint Flags;
    public uint Reserved;
    public IddLuid RenderAdapter;
}
