using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

// The single seam that owns the driver's device. Virtual monitors, the cursor watch and the
// render adapter choice all reach the device through it.
//
// Connecting to nothing is a fact this type reports rather than hides: with no device present,
// Device() answers null, and once a device has been removed it stays null until the driver's
// interface arrives again.
public sealed class DriverConnection : IDisposable
{
    private readonly object gate = new();

    // Roots this instance for the arrival notification, which is handed its address.
    private readonly GCHandle self;
    private readonly nint arrivalNotification;

    private DriverDevice? device;

    // The device queried for removal whose removal is not final yet. While it is held, no other
    // device is opened.
    private DriverDevice? leaving;
    private bool removed;
    private bool disposed;

    // Last read payload: read when a device is opened and again after the render adapter changed.
    private IddCaps caps;

    public unsafe DriverConnection()
    {
        // The handle's address is what the OS passes back as context, so it must exist before
        // registering and is freed if registration fails.
        self = GCHandle.Alloc(this);

        arrivalNotification = Win32.RegisterDevice(DriverContract.InterfaceGuid,
            &OnInterfaceEvent, GCHandle.ToIntPtr(self), out var arrivalError);
        if (arrivalNotification == 0)
        {
            self.Free();
            throw new InvalidOperationException($"Device arrival cannot be watched (Windows error {arrivalError}).");
        }
    }

    // A caller that wants to know the device went away without polling subscribes here.
    // It runs on the notification's thread, after the device has been dropped.
    public event Action? Lost;

    // The adapter the driver renders on, as last read from its caps; null without a device.
    public GpuAdapter? RenderAdapter
    {
        // Going through Connected() lets a driver that has come back be opened on this read
        // instead of waiting for another call.
        get { lock (gate) return Connected() is null ? null : caps.RenderAdapter.ToAdapter(); }
    }

    // Whether the driver reports a hardware cursor in its caps; false without a device.
    public bool HasHardwareCursor
    {
        // Bit 0x1 of the caps flags is the hardware cursor flag this type tests.
        get { lock (gate) return Connected() is not null && (caps.Flags & 0x1) != 0; }
    }

    public bool SetRenderAdapter(GpuAdapter adapter)
    {
        // The device is taken outside the lock because the control call can block and must not
        // hold gate while it waits.
        var device = Device();
        if (device is null) return false;

        var request = new IddSetRenderAdapter
        {
            Request = DriverRequest.For<IddSetRenderAdapter>(),
            Adapter = IddLuid.From(adapter),
        };
        if (!device.Control(DriverContract.SetRenderAdapter, in request).Succeeded) return false;

        // Read again rather than assumed.
        lock (gate)
        {
            // The device may have been removed or replaced during the call; caps are refreshed
            // only for the instance that took the request, so a newer device's caps are never
            // overwritten.
            if (ReferenceEquals(this.device, device)) ReadCaps(device);
        }
        return true;
    }

    // The open device when there is one. Opening is the point where a driver that arrived while
    // nothing could connect finally gets a handle, so a caller discovers a restart simply by asking
    // again instead of being notified of one.
    internal DriverDevice? Device()
    {
        lock (gate)
        {
            return Connected();
        }
    }

    // A handler that arrived after Free would be calling into an instance the GCHandle no longer roots.
    // Unregistering first makes Free the last word: no arrival can be in flight or begin afterwards.
    public void Dispose()
    {
        lock (gate)
        {
            // Set under the lock so a concurrent Connected() cannot open a new device after
            // disposal, and a second Dispose returns here.
            if (disposed) return;
            disposed = true;
        }
        if (arrivalNotification != 0)
        {
            Win32.UnregisterNotification(arrivalNotification);
        }
        // Freed only after unregistering, so OnInterfaceEvent never resolves a freed handle.
        self.Free();

        lock (gate)
        {
            device?.Dispose();
            leaving?.Dispose();
            (device, leaving) = (null, null);
        }
    }

    // Called with gate held. Opens a device when none is held, none is leaving and none was
    // removed since the last arrival.
    private DriverDevice? Connected()
    {
        // The order matters: while a removal is pending or final, opening would grab the interface
        // that the OS is trying to release.
        if (device is null && leaving is null && !removed && !disposed
            && DriverDevice.Open(OnDeviceChange) is { } opened)
        {
            // A device whose caps cannot be read, or whose contract major version is not 1, is
            // never kept, so caps always belong to the held device.
            if (!ReadCaps(opened))
            {
                opened.Dispose();
                return null;
            }

            device = opened;
            return opened;
        }

        return device;
    }

    // The payload is versioned at its header: a reply of another contract version is rejected,
    // and the cost of the rejection is that the caps stay as they were.
    //
    // Called with gate held.
    private bool ReadCaps(DriverDevice device)
    {
        var request = DriverRequest.For<DriverRequest>();
        var result = device.Control<DriverRequest, IddCaps>(DriverContract.QueryCaps, in request, out var read);
        // The major version sits in the upper 16 bits; 0x00010003 passes, 0x00020000 does not.
        if (!result.Succeeded || read.ContractVersion >> 16 != 1) return false;

        caps = read;
        return true;
    }

    // A removal arrives in two steps: queried, then final or failed. At the query only the handle
    // is closed, so the removal can go ahead; the instance is disposed once the removal is settled.
    private void OnDeviceChange(DriverDevice source, DeviceChange change)
    {
        bool connected, draining;
        lock (gate)
        {
            connected = ReferenceEquals(this.device, source);
            // Only the settling notifications end the wait on a leaving instance; a repeated
            // removal query leaves it held.
            draining = ReferenceEquals(leaving, source) && change is DeviceChange.RemovalFailed or DeviceChange.Removed;

            if (connected)
            {
                this.device = null;
                // Any change other than a removal query, such as Failed, drops the device at once,
                // with no leaving step.
                leaving = change == DeviceChange.RemovalQueried ? source : null;
            }
            // The second notification for an instance already left at the removal query.
            if (draining) leaving = null;

            // Only a final removal blocks reopening; a failed removal query lets the next Device()
            // open again.
            removed |= (connected || draining) && change == DeviceChange.Removed;
        }

        // Disposal happens outside the lock because it may close the handle and queue
        // unregistration; doing that under gate would stall other callers.
        if (connected && change == DeviceChange.RemovalQueried)
            source.CloseHandle();
        else if (connected || draining)
            source.Dispose();

        // Raised only for the held device, never for the second step of a leaving instance, so
        // subscribers hear about each loss once.
        if (connected) Lost?.Invoke();
    }

    [UnmanagedCallersOnly]
    private static uint OnInterfaceEvent(nint notification, nint context, uint action, nint data, uint dataSize)
    {
        // 0: the interface arrived.
        if (action == 0 && GCHandle.FromIntPtr(context).Target is DriverConnection connection)
            lock (connection.gate) connection.removed = false;
        // 0: CR_SUCCESS.
        return 0;
    }
}
