/*
 * Request that adds a monitor, carrying a 16-byte display id, up to 256 EDID bytes and 32 mode
 * slots.
 */
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Sequential layout keeps field order and offsets in step with the native struct.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
unsafe struct IddAddMonitor
{
    public DriverRequest Request;
    public fixed byte DisplayId[16];
    public uint ConnectorIndex;
    public uint EdidLength;
    public fixed byte Edid[256];
    public uint ModeCount;
    public uint PreferredMode;
    public IddModes Modes;
}
