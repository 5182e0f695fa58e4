using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

// Virtual display outputs added through the driver, under ids this type issues.
//
// Entries whose device has gone are hidden and dropped at the next add or on remove; an id is
// never issued twice.
public sealed class DriverMonitors : IVirtualMonitors
{
    private readonly DriverConnection connection;
    private readonly ConnectorIndexMap connectors;
    private readonly Dictionary<VirtualMonitorId, AddedMonitor> added = new();
    private readonly ILog log;
    private readonly object gate = new();
    /// <summary>
    /// Only ever incremented, so ids stay unique even after removals.
    /// </summary>
    private uint lastId;

    public DriverMonitors(DriverConnection connection, ConnectorIndexMap connectors, ILog log)
        => (this.connection, this.connectors, this.log) = (connection, connectors, log);

    public event Action? MonitorsLost
    {
        // Forwarded rather than subscribed to: the connection is the only thing that decides
        // when an instance is really gone.
        add => connection.Lost += value;
        remove => connection.Lost -= value;
    }

    public VirtualMonitor? Add(MonitorRequest request, out int error)
    {
        error = 0;
        // A request without modes is refused before any connector is reserved.
        if (connection.Device() is not { } device || request.Modes.Count == 0) return null;

        lock (gate)
        {
            // Entries of a device that is gone are dropped first, so their connectors are free again.
            foreach (var entry in added.Where(static entry => !entry.Value.Device.IsOpen).Select(static entry => entry.Key).ToList())
                added.Remove(entry);

            var taken = added.Values.Select(monitor => monitor.Connector).ToHashSet();

            // A connector the driver turns down as already taken (183) is set aside and the next one
            // the map offers is tried; any other error ends the attempt.
            while (connectors.Choose(request.Display, taken) is { } chosen)
            {
                var native = Native(request, chosen);
                var result = device.Control<IddAddMonitor, IddMonitor>(DriverContract.AddMonitor, in native, out var assigned);
                error = result.Error;
                if (error == 0)
                {
                    // The connector is kept per display only once the driver accepted it, so a
                    // failed attempt reserves nothing.
                    connectors.Keep(request.Display, chosen);
                    var id = new VirtualMonitorId(++lastId);
                    var output = new MonitorOutput(assigned.OsAdapter.ToAdapter(), assigned.OsTargetId);
                    added[id] = new AddedMonitor(device, assigned.MonitorId, chosen, output);
                    return new VirtualMonitor(id, output);
                }

                taken.Add(chosen);
                // Error 183 is retried on the next connector because the connector is already in
                // use elsewhere; any other error would repeat on every connector.
                if (error != 183) break;
            }

            log.Write(LogLevel.Warning, "driver", $"No monitor for Display {request.Display.Value:D}: driver " +
                                                  $"error {error}, connectors tried or held {string.Join(',', taken.Order())}");

            return null;
        }
    }

    // Makes the given mode the monitor's preferred one.
    public bool Prefer(VirtualMonitorId monitor, MonitorMode mode)
    {
        if (Resolve(monitor) is not { } added) return false;
        IddUpdateModes request = new()
        {
            Request = DriverRequest.For<IddUpdateModes>(),
            MonitorId = added.DriverId,
            Mode = ModeList.Native(mode),
        };
        return added.Device.Control<IddUpdateModes>(DriverContract.UpdateModes, in request).Succeeded;
    }

    public void Remove(VirtualMonitorId monitor)
    {
        if (Resolve(monitor) is { } added)
        {
            IddRemoveMonitor request = new()
            {
                Request = DriverRequest.For<IddRemoveMonitor>(),
                MonitorId = added.DriverId,
            };
            // The result is ignored: the entry is dropped either way, and a failed call has
            // already reported the device.
            added.Device.Control<IddRemoveMonitor>(DriverContract.RemoveMonitor, in request);
        }

        // Removed even when Resolve failed, so entries of a gone device do not linger.
        lock (gate) this.added.Remove(monitor);
    }

    // The held connector, so the implementation behind this seam stays interchangeable.
    public int? Connector(InstallationId display) => connectors.Known(display) is { } connector ? (int)connector : null;

    // Called when the display has left for good rather than while it might be rebuilt: keeping the
    // reservation would hold a number nothing will ever claim while this process lives.
    public void ForgetConnector(InstallationId display) => connectors.Forget(display);

    public IReadOnlyList<VirtualMonitor> Current
    {
        get
        {
            lock (gate) return [.. added.Where(static entry => entry.Value.Device.IsOpen)
                .Select(static entry => new VirtualMonitor(entry.Key, entry.Value.Output))];
        }
    }

    // Null when the driver's instance is gone, which is a fact about the device rather than about the caller.
    public GpuAdapter? RenderAdapter => connection.RenderAdapter;

    public bool RenderOn(GpuAdapter adapter) => connection.SetRenderAdapter(adapter);

    internal AddedMonitor? Resolve(VirtualMonitorId monitor)
    {
        lock (gate)
            return added.TryGetValue(monitor, out var entry) && entry.Device.IsOpen ? entry : null;
    }

    internal static unsafe IddAddMonitor Native(MonitorRequest request, uint connector)
    {
        IddAddMonitor native = new()
        {
            Request = DriverRequest.For<IddAddMonitor>(),
            ConnectorIndex = connector,
        };
        // The display id fills exactly 16 bytes, in RFC 4122 byte order.
        request.Display.ToRfc4122Bytes().AsSpan().CopyTo(new Span<byte>(native.DisplayId, 16));

        var edid = EdidBuilder.Build(request.Identity, request.PhysicalSize, request.Modes);
        // The EDID must fit 256 bytes or CopyTo throws.
        edid.CopyTo(new Span<byte>(native.Edid, 256));
        native.EdidLength = (uint)edid.Length;
        native.ModeCount = ModeList.Fill(native.Modes, request.Modes);
        // Index 0 makes the first supplied mode the preferred one.
        native.PreferredMode = 0;
        return native;
    }
}
