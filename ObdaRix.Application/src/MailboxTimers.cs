namespace ObdaRix.Application;

/// <summary>Tokenized per-key timers whose firings run on the owning mailbox: re-arming a key supersedes the
/// pending firing, and a firing already in flight is dropped once its token has gone stale.</summary>
internal sealed class MailboxTimers<TKey> where TKey : notnull
{
    private IClock clock;
    private Action<Action> post;
    private readonly Dictionary<TKey, (IDisposable Timer, int Token)> armed = [];
    private int nextToken;

    public MailboxTimers(IClock clock, Action<Action> post)
    {
        this.clock = clock;
        this.post = post;
    }

    public void Arm(TKey key, TimeSpan delay, Action fired)
    {
        // Cancelling first disposes the old timer and drops its entry, so its token is stale
        // before the new one is issued.
        Cancel(key);
        int token = ++nextToken;
        // A negative delay is treated as zero; the firing is posted to the owner rather than run
        // on the clock's thread.
        var timer = clock.Schedule(delay < TimeSpan.Zero ? TimeSpan.Zero : delay, () => post(
            () =>
            {
                // A firing that was re-armed or cancelled after posting no longer matches the
                // stored token and does nothing.
                if (armed.TryGetValue(key, out var pending) && pending.Token == token)
                {
                    // Removed before the callback so the callback can re-arm the same key.
                    armed.Remove(key);
                    fired();
                }
            }));
        // Stored after scheduling, so the posted check only works if the mailbox runs the firing
        // after Arm returns.
        armed[key] = (timer, token);
    }

    public bool IsArmed(TKey key) => armed.ContainsKey(key);

    public void Cancel(params ReadOnlySpan<TKey> keys)
    {
        foreach (var key in keys)
            if (armed.Remove(key, out var pending)) pending.Timer.Dispose();
    }

    /// <summary>Cancels every armed timer.</summary>
    public void CancelAll() => Cancel([.. armed.Keys]);
}
