using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>
/// The monitors as the screenshot dialog wants them: each with its display name, and the zoom
/// it is running at carried alongside.
/// </summary>
/// <remarks>
/// Names come from the active display targets' friendly names, keyed by GDI device name; a
/// monitor without one falls back to its GDI device name without the leading <c>\\.\</c>.
/// The zoom is the monitor's DPI over 96.
/// </remarks>
internal static class Monitors
{
    public static unsafe IReadOnlyList<(ScreenEntry Screen, double Scale)> Read()
    {
        // GdiName -> FriendlyName, first entry winning.
        var names = new Dictionary<string, string>();

        // Targets with an empty friendly name are skipped so they fall back to the GDI name
        // instead of showing blank.
        foreach (var target in DisplayTargets.Active().Where(target => target.FriendlyName.Length > 0))
        {
            // TryAdd keeps the first name when several targets share a GDI device, as in mirrored
            // displays.
            names.TryAdd(target.GdiName, target.FriendlyName);
        }

        var monitors = new List<ValueTuple<ScreenEntry, double>>();

        monitors.AddRange(MonitorList.Read().Select(monitor =>
        {
            var device = new string(monitor.Info.DeviceName);

            var name = names.TryGetValue(device, out var mapped)
                ? mapped
                : device.TrimStart('\\', '.');

            return new ValueTuple<ScreenEntry, double>(
                new ScreenEntry(monitor.Handle, name, monitor.Info.Monitor.Desktop, false),
                monitor.Dpi / 96.0
            );
        }));

        return [.. monitors];
    }
}
