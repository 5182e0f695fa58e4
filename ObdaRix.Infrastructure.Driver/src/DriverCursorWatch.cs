using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Driver.Native;

namespace ObdaRix.Infrastructure.Driver;

// Pointer positions and shapes a monitor takes from its driver, so the viewer is told where the
// pointer is over a virtual display.
//
// Offered only when the driver reports a hardware cursor in its caps. A watch is bound to the
// device its monitor was added on: when a call on it fails, the watch ends.
public sealed class DriverCursorWatch : ICursorWatch
{
    private readonly DriverConnection connection;
    private readonly DriverMonitors monitors;
    private readonly IClock clock;

    public DriverCursorWatch(DriverConnection connection, DriverMonitors monitors, IClock clock)
        => (this.connection, this.monitors, this.clock) = (connection, monitors, clock);

    // Null when the driver reports no hardware cursor or when the monitor is gone.
    public IDisposable? Watch(VirtualMonitorId monitor, ICursorListener listener)
    {
        // Checking caps first avoids starting a thread for a driver that will never answer cursor
        // waits.
        if (!connection.HasHardwareCursor || monitors.Resolve(monitor) is not { } added) return null;

        return new Watcher(added, clock, listener);
    }

    // Blocking calls on a thread of their own: wait for a position, hand it over, wait again.
    // A failed call ends the watch.
    private sealed class Watcher : IDisposable
    {
        private readonly Thread thread;
        private readonly CancellationTokenSource stop = new();

        public Watcher(AddedMonitor monitor, IClock clock, ICursorListener listener)
        {
            thread = new Thread(() => Run(monitor, clock, listener))
            {
                IsBackground = true,
                Name = "ObdaRix cursor watch",
            };
            thread.Start();
        }

        // Cancels before joining: the call on the watch thread is parked on `stop` itself, so
        // this returns as soon as that call does rather than when a position arrives.
        public void Dispose()
        {
            stop.Cancel();
            thread.Join();
            stop.Dispose();
        }

        private void Run(AddedMonitor monitor, IClock clock, ICursorListener listener)
        {
            // One call is reused for every wait, so the overlapped state is not rebuilt on each
            // movement.
            using var call = monitor.Device.NewCall();

            // Sized for the record plus the largest shape the driver sends.
            var reply = new byte[Unsafe.SizeOf<IddCursor>() + 256 * 1024];

            var request = new IddCursorWait
            {
                Request = DriverRequest.For<IddCursorWait>(),
                MonitorId = monitor.DriverId,
            };
            while (!stop.IsCancellationRequested)
            {
                // The token cancels a blocked wait, which is what lets Dispose join promptly.
                var result = monitor.Device.Control(call, DriverContract.WaitCursor, MemoryMarshal.AsBytes(new ReadOnlySpan<IddCursorWait>(in request)),
                    reply, stop.Token);
                // A failure, cancellation or short reply ends the thread; the watch is not
                // restarted on another device.
                if (!result.Succeeded || result.BytesReturned < Unsafe.SizeOf<IddCursor>()) return;

                var cursor = MemoryMarshal.Read<IddCursor>(reply);

                // Sending LastShapeId lets the driver omit a shape the viewer already has; a zero
                // length means no shape came with this reply.
                if (cursor.ShapeId != request.LastShapeId && cursor.ShapeLength > 0)
                {
                    var data = reply.AsSpan(Unsafe.SizeOf<IddCursor>(),
                        (int)Math.Min(cursor.ShapeLength, (uint)(result.BytesReturned - Unsafe.SizeOf<IddCursor>())));
                    if (CursorSprites.Build(in cursor, data) is { } sprite) listener.ShapeChanged(sprite);
                    request.LastShapeId = cursor.ShapeId;
                }

                // Every iteration tells the viewer where the pointer is, not only when the shape changed.
                listener.Moved(new CursorSample(cursor.Visible != 0, cursor.X, cursor.Y, clock.Now));
            }
        }
    }
}
