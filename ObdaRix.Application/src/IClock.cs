using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The time the use cases read and wait on.</summary>
public interface IClock
{
    /// <summary>The monotonic time, for measuring spans; never jumps with the wall clock.</summary>
    MonotonicInstant Now { get; }

    /// <summary>The wall-clock time, for what is stored and compared across runs.</summary>
    DateTimeOffset WallNow { get; }

    /// <summary>Runs <paramref name="action"/> once after <paramref name="delay"/>, off the caller's thread;
    /// disposing the returned handle cancels it.</summary>
    IDisposable Schedule(TimeSpan delay, Action action);

    /// <summary>Runs a work item on the clock's threads.</summary>
    void Queue(IThreadPoolWorkItem work);
}
