namespace ObdaRix.Domain;

/// <summary>
/// Remembers where each window was before it was snapped.
/// </summary>
/// <remarks>
/// Snapping sees only where a window is, not where it was, so this keeps
/// the place before the snap for later. It holds at most
/// <see cref="Capacity" /> records and drops the oldest first.
/// </remarks>
public sealed class SnapHistory
{
    /// <summary>Recordings kept at once.</summary>
    public const int Capacity = 32;

    /// <summary>
    /// Oldest record first, so removing index 0 drops the oldest; a re-recorded window moves to the
    /// end.
    /// </summary>
    private readonly List<SnapRecord> records = new();

    /// <summary>Remembers a snap, replacing any earlier record of the same window.</summary>
    /// <remarks>
    /// If the window is still where its last snap put it, the earlier
    /// record is kept with only its <see cref="SnapRecord.Snapped" /> frame
    /// updated, so the place before the first snap is not lost.
    /// </remarks>
    public void Record(
        nint window,
        DesktopRect before,
        DesktopRect snapped,
        bool wasMaximised)
    {
        var existing = records.FindIndex(record => record.Window == window);
        // A repeat snap from where the last snap left the window keeps the earlier record; a
        // window moved by hand since then starts a fresh one.
        var earlier = existing >= 0 && WindowGeometry.IsClose(
            records[existing].Snapped,
            before)
            ? records[existing]
            : null;

        // Removed before adding so a window never has two records and its record moves to the
        // newest end.
        if (existing >= 0)
            records.RemoveAt(existing);

        records.Add(
            earlier is not null
                ? earlier with
                {
                    Snapped = snapped,
                }
                : new SnapRecord(window, before, snapped, wasMaximised));

        // Only one record is added per call, so dropping one keeps the count at Capacity.
        if (records.Count > Capacity)
            records.RemoveAt(0);
    }

    /// <summary>
    /// Takes this window's record, if it still applies.
    /// </summary>
    /// <param name="window">The window.</param>
    /// <param name="frame">Where the window is now.</param>
    /// <returns>
    /// The record, removed from the history, when the window is still where
    /// it was snapped to; otherwise <c>null</c>.
    /// </returns>
    public SnapRecord? Take(nint window, DesktopRect frame)
    {
        // A record whose snapped frame no longer matches stays in the history, but this window
        // finds nothing until it is snapped again.
        var at = records.FindIndex(
            record => record.Window == window && WindowGeometry.IsClose(record.Snapped, frame));

        if (at < 0)
            return null;

        var record = records[at];
        records.RemoveAt(at);

        return record;
    }
}
