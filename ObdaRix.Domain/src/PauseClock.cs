namespace ObdaRix.Domain;

/// <summary>
/// Which stretches of the recording are kept once the paused ones are cut out,
/// and where a time lands once they are gone.
/// </summary>
public sealed class PauseClock
{
    private readonly List<(long From, long To)> ended = [];
    private long? pausedAt;

    /// <summary>Whether a pause is open.</summary>
    public bool IsPaused => pausedAt is not null;

    /// <summary>Opens a pause at <paramref name="at"/>; a second one is ignored.</summary>
    public void Pause(long at)
        => pausedAt ??= Math.Max(at, ended.Count > 0 ? ended[^1].To : 0);

    /// <summary>Closes it: everything from then on stays, shifted earlier.</summary>
    public void Resume(long at)
    {
        if (pausedAt is not long from) return;
        pausedAt = null;
        // A resume at or before the pause's start leaves nothing to cut, so no empty stretch is
        // recorded.
        if (at > from) ended.Add((from, at));
    }

    /// <summary>
    /// <paramref name="time"/> with every paused stretch taken out: <c>null</c>
    /// where it lands inside one.
    /// </summary>
    public long? Shift(long time)
    {
        long removed = 0;
        foreach ((long from, long to) in Pauses())
        {
            if (time < from) break;
            // Times within a pause, including the open one that runs to long.MaxValue, have no
            // place in the cut recording.
            if (time < to) return null;

            removed += to - from;
        }

        // With pauses 10–20 and 30–35, a time of 40 lands at 40 - 15 = 25.
        return time - removed;
    }

    /// <summary>
    /// The stretches between the pauses, over <paramref name="from"/> … <paramref name="to"/>,
    /// each with where its start lands once the pauses are taken out.
    /// </summary>
    public IReadOnlyList<(long From, long To, long Removed)> Kept(long from, long to)
    {
        List<(long From, long To, long Removed)> kept = [];
        long start = from;
        long removed = 0;

        foreach ((long pausedFrom, long pausedTo) in Pauses())
        {
            // Pauses wholly before the range only add to what is removed from later starts.
            if (pausedTo <= start)
            {
                removed += pausedTo - pausedFrom;
                continue;
            }

            if (pausedFrom >= to) break;

            // Removed is what was cut before this stretch: with a pause 10–20, the stretch from 20
            // starts at 20 - 10 = 10.
            if (pausedFrom > start) kept.Add((start, pausedFrom, start - removed));
            // An open pause never ends, so nothing after it is kept.
            if (pausedTo == long.MaxValue) return kept;
            start = pausedTo;
            removed += pausedTo - pausedFrom;
        }

        if (start < to) kept.Add((start, to, start - removed));
        return kept;
    }

    /// <summary>The ended pauses, then a pause still open, which never ends.</summary>
    private IEnumerable<(long From, long To)> Pauses()
        => pausedAt is long at ? ended.Append((at, long.MaxValue)) : ended;
}
