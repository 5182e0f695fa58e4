using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using ObdaRix.Infrastructure.Driver.Native;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Driver;

// One opened instance of the driver's device: its handle, the removal notification registered
// for it, and the single place that turns failed calls and removal notifications into changes
// for its owner.
//
// Callers tell instances apart by identity of this object rather than by handle value.
internal sealed partial class DriverDevice : IDisposable
{
    private const uint ConfigManagerSuccess = 0;

    // Errors with which a call fails once the device has gone from under its handle - all of
    // which this type reports as the device failing.
    private const int ErrorBadCommand = 22;
    /// <summary>
    /// These three plus ERROR_INVALID_HANDLE are how calls fail once the device is gone.
    /// </summary>
    private const int ErrorDeviceNotConnected = 1167;
    private const int ErrorDeviceRemoved = 1617;

    private readonly SafeFileHandle handle;
    private readonly Action<DriverDevice, DeviceChange> changed;

    // Roots this instance while the removal notification can still call it.
    private GCHandle self;
    private nint removalNotification;

    private readonly CancellationTokenSource closing=new();
    private int disposed;

    private DriverDevice(SafeFileHandle handle, Action<DriverDevice, DeviceChange> changed)
        => (this.handle, this.changed) = (handle, changed);
    public bool IsOpen => !handle.IsClosed;
    public static DriverDevice? Open(Action<DriverDevice, DeviceChange> changed)
    {
        // Null when no interface of the driver's class is present or it cannot be opened.
        if (InterfacePath() is not { } path) return null;
        // Overlapped mode is required because calls go through OverlappedCall and can be
        // cancelled.
        var file = Kernel32.CreateFile(path, 0xC0000000 /* GENERIC_READ | GENERIC_WRITE */,
            3 /* FILE_SHARE_READ | FILE_SHARE_WRITE */, 0, 3 /* OPEN_EXISTING */,
            0x40000000 /* FILE_FLAG_OVERLAPPED */, 0);

        if (file.IsInvalid)
        {
            file.Dispose();
            return null;
        }

        var device = new DriverDevice(file, changed);
        // Removal is watched from the moment of opening, so no removal query goes unseen by the
        // owner.
        device.WatchRemoval();
        return device;
    }

    // Sends a request that has no reply.
    // TIn must be a sequential struct so it can be copied as bytes directly into a driver's request buffer.
    public ControlResult Control<TIn>(uint code, in TIn input) where TIn : unmanaged
    {
        using var call = NewCall();
        return Control(call, code, MemoryMarshal.AsBytes(new ReadOnlySpan<TIn>(in input)),
            default, CancellationToken.None);
    }

    // Blittable unmanaged struct copied directly from the output buffer
    public ControlResult Control<TIn, TOut>(uint code, in TIn input, out TOut output)
        where TIn : unmanaged where TOut : unmanaged
    {
        output = default;
        using var call = NewCall();
        return Control(call, code, MemoryMarshal.AsBytes(new ReadOnlySpan<TIn>(in input)),
            MemoryMarshal.AsBytes(new Span<TOut>(ref output)), CancellationToken.None);
    }

    // For a caller that keeps one call alive across many iterations, such as one waiting for cursor movement.
    public OverlappedCall NewCall() => new(handle, closing.Token);

    public ControlResult Control(OverlappedCall call, uint code, ReadOnlySpan<byte> input,
        Span<byte> output, CancellationToken cancel)
    {
        var result = call.Run(code, input, output, cancel);

        // An invalid handle (6) and these errors are how a call fails once the interface is gone,
        // so each is reported as the device failing.
        if (result.Error is 6 or ErrorBadCommand or ErrorDeviceNotConnected or ErrorDeviceRemoved)
            changed(this, DeviceChange.Failed);
        return result;
    }

    // Closes the handle without releasing anything else: letting go of the interface is what lets
    // a queried removal go ahead.
    public void CloseHandle()
    {
        // Cancelling first releases overlapped calls still waiting on the handle, such as a cursor
        // wait.
        closing.Cancel();
        handle.Dispose();
    }

    public void Dispose()
    {
        // Both the owner and Dispose of the connection can reach here; the exchange makes the
        // second call a no-op.
        if (Interlocked.Exchange(ref disposed, 1) != 0) return;
        CloseHandle();
        var notification = removalNotification;

        if (notification != 0)
        {
            // The handle is copied so the queued work frees this registration's handle and not a
            // later value of the field.
            var pinned = self;

            // Unregistering waits for a notification in flight, which may be the very one this
            // call runs under, so the wait is given to the pool instead.
            _ = ThreadPool.UnsafeQueueUserWorkItem(_ =>
            {
                Win32.UnregisterNotification(notification);
                pinned.Free();
            }, null);
        }
    }

    [UnmanagedCallersOnly]
    private static uint OnDeviceEvent(nint notification, nint context, uint action, nint data, uint dataSize)
    {
        var change = action switch
        {
            2 => DeviceChange.RemovalQueried,   // CM_NOTIFY_ACTION_DEVICEQUERYREMOVE
            3 => DeviceChange.RemovalFailed,    // CM_NOTIFY_ACTION_DEVICEQUERYREMOVEFAILED
            4 or 5 => DeviceChange.Removed,     // CM_NOTIFY_ACTION_DEVICEREMOVEPENDING, CM_NOTIFY_ACTION_DEVICEREMOVECOMPLETE
            _ => (DeviceChange?)null,
        };

        // Actions not mapped above are acknowledged and otherwise ignored.
        if (change is { } final && GCHandle.FromIntPtr(context).Target is DriverDevice device)
            device.changed(device, final);
        return ConfigManagerSuccess;
    }

    // The first interface path of the driver's class, or null when none is present.
    private static unsafe string? InterfacePath()
    {
        var interfaceGuid = DriverContract.InterfaceGuid;

        // Twice: the first call reports how much room the list needs, the second fills it.
        // The size counts characters, the list's terminators included.
        if (Win32.InterfaceListSize(out uint size, in interfaceGuid, 0, 0) != ConfigManagerSuccess
            || size <= 1)
            return null;

        var buffer = new char[(int)size];
        fixed (char* first = buffer)
        {
            if (Win32.InterfaceList(in interfaceGuid, 0, first, size, 0) != ConfigManagerSuccess) return null;
        }

        // Only the first path of the list is used.
        var end = Array.IndexOf(buffer, '\0');
        // An empty first entry yields null rather than an empty path.
        return end > 0 ? new string(buffer, 0, end) : null;
    }
}
