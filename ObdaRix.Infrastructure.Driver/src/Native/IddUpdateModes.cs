namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_UPDATE_MODES from IDD.h
/// </summary>
struct IddUpdateModes
{
    public DriverRequest Request;
    public uint MonitorId;
    /// <summary>
    /// A single mode replaces the monitor's mode, unlike the 32-slot list used when adding one.
    /// </summary>
    public IddMode Mode;
}
