using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Reads the full and work rectangles of each monitor in desktop coordinates.
/// </summary>
public sealed class MonitorAreas : IMonitorAreas
{
    public IReadOnlyList<MonitorArea> Read()
    {
        var areas = new List<MonitorArea>();
        // One entry per monitor, in the order MonitorList returns them.
        areas.AddRange(MonitorList.Read().Select(monitor => Of(monitor.Info, monitor.Dpi)));
        return new ReadOnlyCollection<MonitorArea>(areas);
    }

    internal static MonitorArea Of(MonitorList.MonitorInfo info, int dpi)
    {
        // Full bounds, then the work area without the taskbar, both in desktop coordinates.
        return new MonitorArea(info.Monitor.Desktop, info.Work.Desktop, dpi);
    }
}
