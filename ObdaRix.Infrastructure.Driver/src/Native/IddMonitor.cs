namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_MONITOR from IDD.h
/// </summary>
struct IddMonitor
{
    public uint StructSize;
    public uint MonitorId;
    /// <summary>
    /// OsAdapter and OsTargetId identify the monitor as the operating system sees it.
    /// </summary>
    public IddLuid OsAdapter;
    public uint OsTargetId;
    public uint Reserved;
}
