using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>
/// The use cases' time in the App and the Host: the engine's monotonic clock, so the sessions'
/// instants and the engine's events are read on one clock, and the thread pool for waits and work.
/// </summary>
public sealed class EngineClock : IClock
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
