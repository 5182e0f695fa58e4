using System.Collections.Concurrent;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>Dedicated thread draining engine events in arrival order. No
/// bounded queue, so no event is dropped.</summary>
internal sealed class EventPump : IDisposable
{
    /// <summary>
    /// Unbounded, so Post never blocks and never drops; a slow recipient lets the queue grow
    /// instead.
    /// </summary>
    private readonly BlockingCollection<Action> mail = new();
    private readonly Thread thread;
    private readonly Action<Exception> failed;

    public EventPump(Action<Exception> failed)
    {
        this.failed = failed;
        thread = new Thread(Run)
        {
            IsBackground = true,
            Name = "ObdaRix engine events",
        };
        thread.Start();
    }

    public void Post(Action action) => mail.Add(action);

    public void Dispose()
    {
        mail.CompleteAdding();
        // A recipient that disposes from inside this thread's own dispatched
        // action cannot join the thread it is standing on. That action
        // finishes on its own; the thread then sees CompleteAdding and
        // leaves.
        if (Thread.CurrentThread != thread) thread.Join();
    }

    private void Run()
    {
        foreach (var action in mail.GetConsumingEnumerable())
        {
            // A throwing action is reported and the loop carries on, so one failing recipient does
            // not stop later events.
            try { action(); }
            catch (Exception failure) { failed(failure); }
        }
    }
}
