using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

// One display's input speed for the probe's window: how many samples were posted
// and how stale they were on arrival. Only the latest status makes it to the
// report.
internal sealed class InputTally
{
    // The occurrences over one second a direct touch can produce; enough for a
    // distribution without holding a window of samples.
    private const int Capacity = 1024;

    // Touch samples are stamped by the phone's clock, which may be set minutes
    // in either direction; anything beyond this is that offset speaking, not
    // the connection, and would poison the percentiles.
    private static readonly TimeSpan LeastLatency = TimeSpan.FromMilliseconds(-50);
    private static readonly TimeSpan MostLatency = TimeSpan.FromSeconds(1);

    private readonly long[] latencies = new long[Capacity];
    private int kept, nextOverwrite;
    private long posted, dropped;

    /// <summary>
    /// Every call counts toward posted, even when the latency is missing or out of range and no
    /// sample is kept.
    /// </summary>
    public void Posted(TimeSpan? latency)
    {
        posted++;
        if (latency is not { } time || time < LeastLatency || time > MostLatency)
        {
            return;
        }
        long microseconds = (long)time.TotalMicroseconds;
        if (kept < Capacity)
        {
            latencies[kept++] = microseconds;
        }
        else
        {
            // Once the buffer is full, the oldest slot is overwritten in turn, so the window keeps
            // the most recent Capacity samples.
            latencies[nextOverwrite] = microseconds;
            nextOverwrite = (nextOverwrite + 1) % Capacity;
        }
    }

    // What the link shed under back-pressure; never races the window since only
    // the mailbox reads or writes this.
    public void Dropped(int samples) => dropped += samples;

    public InputHealth? CloseWindow()
    {
        var window = latencies.AsSpan(0, kept);
        // Sorting in place is harmless because the window is reset right after; percentiles are
        // read by index from the sorted span.
        window.Sort();
        // Nothing posted and nothing dropped yields null; counts with no kept sample yield a
        // health without a distribution.
        InputHealth? health = posted <= 0 && dropped <= 0 ? null
            : new InputHealth(posted, dropped,
                kept > 0 ? new Distribution(
                    window[Percentile.Index(0.5, kept)],
                    window[Percentile.Index(0.95, kept)],
                    null) : null);
        // Resetting every counter starts the next window empty; the array keeps stale values that
        // kept hides.
        posted = dropped = 0;
        kept = nextOverwrite = 0;
        return health;
    }
}
