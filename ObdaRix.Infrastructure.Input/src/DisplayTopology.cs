/*
 * Builds a text report of the display setup. It starts with the projection from the current
 * database configuration, then writes one line per target from the full path list, grouped by
 * adapter and target id. Each line gives the target's friendly name, adapter, target id, output
 * technology and availability, plus the position and size of its active source mode or the word
 * inactive.
 */
using System.Text;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// A readable dump of the display topology: the projection, and per target
/// its name, adapter, output and position.
/// </summary>
public static class DisplayTopology
{
    private const int Success = 0;
    private const uint QdcAllPaths = 0x1;
    private const uint QdcDatabaseCurrent = 0x4;

    public static string Describe()
    {
        var report = new StringBuilder();
        report.AppendLine($"Projection: {Projection(DisplayConfigQuery.Read(QdcDatabaseCurrent).Topology)}");
        var query = DisplayConfigQuery.Read(QdcAllPaths);

        foreach (var group in query.Paths.GroupBy(path => (
            Value: path.Target.AdapterId.Value,
            path.Target.Id)))
        {
            // The group's first path supplies the name and target fields; the position comes from
            // the group's first active path, if there is one.
            var path = group.First();
            var active = group
                .Where(current => (current.Flags & DisplayConfig.PathActive) != 0)
                .Select(current => (DisplayPath?)current)
                .FirstOrDefault();
            // The source ModeInfoIndex is used whole as a mode index, only when it fits in an int
            // and lies below the mode count; otherwise the target reads as inactive.
            var position = active is { } shown &&
                shown.Source.ModeInfoIndex is <= int.MaxValue and var mode &&
                mode < query.Modes.Length
                    ? $"active at {query.Modes[(int)mode].PositionX},{query.Modes[(int)mode].PositionY} " +
                        $"{query.Modes[(int)mode].Width}x{query.Modes[(int)mode].Height}"
                    : "inactive";

            report.AppendLine(
                $"Display path: {Name(path.Target)}, adapter {path.Target.AdapterId.Value:X}, " +
                $"target {path.Target.Id}, " +
                $"output {path.Target.OutputTechnology:X}, {(path.Target.TargetAvailable != 0 ? "available" : "unavailable")}, {position}");
        }

        return report.ToString();
    }

    private static string Projection(uint topology) =>
        topology switch
        {
            DisplayConfig.TopologyInternal => "PC screen only",
            DisplayConfig.TopologyClone => "Duplicate",
            DisplayConfig.TopologyExtend => "Extend",
            DisplayConfig.TopologyExternal => "Second screen only",
            _ => $"unknown ({topology})"
        };

    private static unsafe string Name(PathTargetInfo target)
    {
        // Size is that of the whole request, not only the header.
        var request = new TargetDeviceName
        {
            Header = new DeviceInfoHeader
            {
                Type = DisplayConfig.DeviceNameRequestType,
                Size = (uint)sizeof(TargetDeviceName),
                AdapterId = target.AdapterId,
                Id = target.Id
            }
        };

        // A failed call and an empty name both give (no name).
        return DisplayConfig.DisplayConfigGetDeviceInfo(&request.Header) == Success &&
            new string(request.FriendlyName) is { Length: > 0 } name
                ? name
                : "(no name)";
    }
}
