namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_REMOVE_MONITOR from IDD.h
/// </summary>
struct IddRemoveMonitor
{
    public DriverRequest Request;
    public uint MonitorId;
    /// <summary>
    /// Reserved keeps the struct size matching the native layout; it is never read here.
    /// </summary>
    public uint Reserved;
}
