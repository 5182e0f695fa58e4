using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine;

namespace ObdaRix.Host;

/// <summary>
/// The Host's time: the engine's monotonic clock, so the sessions' instants and the engine's events
/// are read on one clock, and the thread pool for waits and work.
/// </summary>
internal sealed class EngineClock : IClock
{
    public MonotonicInstant Now => EngineHost.Now;

    public DateTimeOffset WallNow => DateTimeOffset.UtcNow;

    public IDisposable Schedule(TimeSpan delay, Action action)
    {
        Timer? timer = null;
        // The callback holds the timer, so a timer nobody else keeps still fires.
        timer = new Timer(_ =>
        {
            timer!.Dispose();
            action();
        }, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        timer.Change(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, Timeout.InfiniteTimeSpan);
        return timer;
    }

    public void Queue(IThreadPoolWorkItem work) => ThreadPool.UnsafeQueueUserWorkItem(work, preferLocal: false);
}
