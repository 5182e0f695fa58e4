/*
 * Virtual monitor identified by a wrapped uint, paired with its output.
 */
namespace ObdaRix.Application;

public readonly record struct VirtualMonitorId(uint Value);

public sealed record VirtualMonitor(VirtualMonitorId Id, MonitorOutput Output);
