namespace ObdaRix.Application;

internal sealed class SerialMailbox : System.Threading.IThreadPoolWorkItem
{
    private readonly Queue<Action> mail = new();
    private readonly object gate = new();
    private ILog log;
    private IClock? drainsOn;
    private bool isDraining;
    public SerialMailbox(ILog log, IClock? drainsOn = null) { this.log = log; this.drainsOn = drainsOn; }

    /// <summary>Queues an action for the next drain; at most one drain ever runs at a time, so
    /// the actions run one after another in the order they were posted, whatever the threads.</summary>
    public void Post(Action action)
    {
        // Enqueue and the draining flag change together under the lock, so exactly one poster
        // starts a drain and later posts only add mail.
        lock (gate)
        {
            mail.Enqueue(action);
            if (isDraining) return;
            isDraining = true;
        }
        // Without a clock the posting thread drains inline, running this action and any posted
        // meanwhile before Post returns.
        if (drainsOn == null) Drain();
        else drainsOn.Queue(this);
    }

    /// <summary>Queues an action and completes when it has run: inside a mailboxed member the
    /// caller sees only what the action returns, and that must be its done work, not an
    /// acknowledgement handed back while the work is still queued.</summary>
    public Task Run(Action action)
    {
        // Continuations run asynchronously so a caller's awaiting code does not run inside the
        // drain and hold up later mail.
        var ran = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // Completed in finally so the task finishes even when the action throws; the failure
        // itself is only logged by the drain.
        Post(() => { try { action(); } finally { ran.SetResult(); } });
        return ran.Task;
    }

    // IThreadPoolWorkItem.Execute, explicit so that no caller is handed a member the contract offers.
    void System.Threading.IThreadPoolWorkItem.Execute() => Drain();

    private void Drain()
    {
        while (true)
        {
            Action next;
            // The flag is cleared under the same lock as the empty check, so a concurrent post
            // either sees the drain still running or starts a new one.
            lock (gate) { if (!mail.TryDequeue(out var action)) { isDraining = false; break; } next = action; }
            // A failing action is logged and the loop continues, so one failure never stalls the
            // actions after it.
            try { next(); }
            catch (Exception failed) { log.Write(LogLevel.Error, "mailbox", $"A mail failed and the rest still run: {failed}"); }
        }
    }
}
