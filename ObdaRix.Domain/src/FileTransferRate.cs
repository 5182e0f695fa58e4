namespace ObdaRix.Domain;

/// <summary>
/// The rate a transfer is moving at: bytes over a short window of its own measurement, and
/// nothing once the window holds no movement to divide.
/// </summary>
public sealed class FileTransferRate
{
    public static readonly TimeSpan Window = TimeSpan.FromSeconds(3);

    /// <summary>How long a transfer must have been moving before its rate is shown.</summary>
    public static readonly TimeSpan ShownAfter = TimeSpan.FromSeconds(1);
    private readonly Queue<(MonotonicInstant At, ulong Received)> points = new();
    private (MonotonicInstant At, ulong Received) last;
    private MonotonicInstant? movingSince;

    public void Add(MonotonicInstant now, ulong done, bool isMoving)
    {
        if (!isMoving)
        {
            // Any pause resets the window and the ShownAfter delay, so a resumed transfer waits
            // again.
            points.Clear();
            movingSince = null;
            return;
        }

        movingSince ??= now;
        last = (now, done);
        points.Enqueue(last);
        // The newest point is never older than Window, so the queue never empties here.
        while (now - points.Peek().At > Window)
        {
            points.Dequeue();
        }
    }

    public ulong? BytesPerSecond(MonotonicInstant now)
    {
        if (movingSince is not { } since || now - since < ShownAfter
            || !points.TryPeek(out var first) || last.Received <= first.Received || last.At <= first.At)
        {
            return null;
        }

        // E.g. 6,000,000 bytes over 3 s gives 2,000,000 bytes per second.
        return (ulong)((last.Received - first.Received) / (last.At - first.At).TotalSeconds);
    }
}
