using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Driver;

/// <summary>
/// A monitor the driver added: the device instance it lives on, the driver's own id for it, the
/// connector it was added at and the output Windows knows it as.
/// </summary>
internal sealed record AddedMonitor(DriverDevice Device, uint DriverId, uint Connector, MonitorOutput Output);
