/*
 * Turns periodic snapshots of file transfers into ordered panel rows, one per standalone transfer
 * or per batch, and decides when the panel should first open. Each public Fold call groups the
 * samples, rebuilds or updates an Entry per group through the private Fold, drops rows no longer
 * sampled unless they failed, and calls Publish to sort into Rows. Entries survive between calls
 * and keep their rate history, first-seen time and arrival number. The isOpenSpent flag makes the
 * open signal fire once until every row is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaRix.Domain;

/// <summary>
/// Строки панельки передачи файлов: каждая передача или пачка — одна строка,
/// со скоростью и состоянием. Строка с отказом остаётся, пока её не уберут.
/// </summary>
public sealed class FileTransferRows
{
    /// <summary>
    /// Сколько длится загрузка напролёт, чтобы панелка к ней открылась.
    /// </summary>
    public static readonly TimeSpan OpenAfter = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Started is an arrival counter used as the tie-break in sorting; Since is when the row first
    /// appeared; both are kept across updates.
    /// </summary>
    private sealed record Entry(long Started, MonotonicInstant Since, FileTransferRate Rate, FileTransferRow Row)
    {
        /// <summary>Загрузка без отказа длится уже не меньше <see cref="OpenAfter"/>.</summary>
        public bool IsLastingUpload(MonotonicInstant now) => Row is
        {
            Direction: FileTransferDirection.Upload,
            State: not FileTransferState.Failed,
        } && now - Since >= OpenAfter;
    }

    /// <summary>
    /// Keyed by the head sample's Id, which is also the group key.
    /// </summary>
    private readonly Dictionary<int, Entry> entries = new();

    private long started;

    /// <summary>
    /// Set once an open has been signalled or the person closed the panel; Publish clears it only
    /// when no entries remain.
    /// </summary>
    private bool isOpenSpent;

    /// <summary>
    /// Строки панельки: сначала движущиеся, потом приостановленные, в очереди,
    /// ожидающие экрана, и отказы последними.
    /// </summary>
    public IReadOnlyList<FileTransferRow> Rows { get; private set; } = Array.Empty<FileTransferRow>();

    /// <summary>
    /// Складывает сэмплы в строки. Возвращает true, когда панелке впервые пора
    /// открыться для загрузки, длящейся не меньше <see cref="OpenAfter"/>.
    /// </summary>
    /// <param name="samples">Сэмплы всего, что летит.</param>
    /// <param name="displayName">Как назвать экран в строке.</param>
    /// <param name="now">Секундомер.</param>
    public bool Fold(
        IReadOnlyList<FileTransferSample> samples,
        Func<InstallationId, string> displayName,
        MonotonicInstant now)
    {
        HashSet<int> sampled = new();

        // A sample with Batch set joins the group of its batch head; a sample without Batch forms
        // its own group keyed by its Id.
        foreach (IGrouping<int, FileTransferSample> group in samples.GroupBy(sample => sample.Batch ?? sample.Id))
        {
            FileTransferSample? head = group.FirstOrDefault(sample => sample.Id == group.Key);
            // A group whose head is absent is neither folded nor marked sampled, so its entry is
            // dropped below unless it failed.
            if (head is null)
            {
                continue;
            }

            sampled.Add(group.Key);
            Fold(
                head,
                group.Where(sample => sample.Id != group.Key && !sample.Phase.HasEnded).ToList(),
                displayName(head.Display),
                now);
        }

        // Строки, пропавшие из сэмплов, уходят; отказы остаются, пока их не уберут.
        foreach (int id in entries
            .Where(entry => !sampled.Contains(entry.Key) && entry.Value.Row.State is not FileTransferState.Failed)
            .Select(entry => entry.Key)
            .ToList())
        {
            entries.Remove(id);
        }

        // Example: an upload first folded at t=0 and still running at t=2.5s makes this true once;
        // later calls return false until the entries empty out.
        bool opened = !isOpenSpent && entries.Values.Any(entry => entry.IsLastingUpload(now));
        isOpenSpent |= opened;

        Publish();
        return opened;
    }

    /// <summary>Человек закрыл панелку: отказы убираются, и сама она больше не откроется, пока строки не кончатся.</summary>
    public void ClosedByPerson()
    {
        foreach (int id in entries.Where(entry => entry.Value.Row.State is FileTransferState.Failed).Select(entry => entry.Key).ToList())
        {
            entries.Remove(id);
        }

        // If no rows remain, the Publish call below resets this to false again.
        isOpenSpent = true;

        Publish();
    }

    private void Fold(
        FileTransferSample head,
        IReadOnlyList<FileTransferSample> members,
        string display,
        MonotonicInstant now)
    {
        // Finished or cancelled heads lose their row at once, even though the group was still
        // marked sampled.
        if (head.Phase is FileTransferPhase.DonePhase or FileTransferPhase.CancelledPhase)
        {
            entries.Remove(head.Id);
            return;
        }

        Entry? existing = entries.GetValueOrDefault(head.Id);
        // Reusing the stored rate keeps the speed average continuous across calls.
        FileTransferRate rate = existing?.Rate ?? new FileTransferRate();

        // Progress is the head's own bytes plus those of members that have not ended.
        ulong done = head.Done + members.Aggregate(0UL, (sum, member) => sum + member.Done);

        // A failed head wins; otherwise the most advanced member state by Rank is used, so one
        // moving member and one queued member give Moving, and Failed is picked only when every
        // member failed.
        FileTransferState state = head.Phase is FileTransferPhase.Failed failure
            ? new FileTransferState.Failed(failure.Reason)
            : members.Count > 0
                ? members.Select(member => State(member.Phase)).OrderBy(Rank).First()
                : State(head.Phase);

        // Only samples taken while moving count toward the speed.
        rate.Add(now, done, state is FileTransferState.MovingState);

        ulong? meanBytesPerSecond = rate.BytesPerSecond(now);
        bool slowed = state is FileTransferState.MovingState
            && (head.IsSlowedForPicture || members.Any(member => member.IsSlowedForPicture));

        // The row total is at least the bytes done, so a short reported Total never shows progress
        // past the total.
        entries[head.Id] = new Entry(
            existing?.Started ?? ++started,
            existing?.Since ?? now,
            rate,
            new FileTransferRow(
                head.Id,
                head.Display,
                display,
                head.Direction,
                head.Name,
                head.Batch == head.Id,
                Bytes(done),
                Bytes(Math.Max(head.Total, done)),
                meanBytesPerSecond is null ? null : Bytes(meanBytesPerSecond.Value),
                state,
                head.IsCancellable) { IsPrioritized = head.IsPrioritized, IsSlowedForPicture = slowed });
    }

    public void SetPrioritized(int id, bool prioritized)
    {
        if (entries.TryGetValue(id, out Entry? entry))
        {
            // The next Fold rebuilds this row from the head sample's own IsPrioritized value.
            entries[id] = entry with { Row = entry.Row with { IsPrioritized = prioritized } };
            Publish();
        }
    }

    /// <summary>Убирает строку с отказом.</summary>
    public void Clear(int id)
    {
        // Rows in any other state are left alone.
        if (entries.TryGetValue(id, out Entry? entry) && entry.Row.State is FileTransferState.Failed)
        {
            entries.Remove(id);
            Publish();
        }
    }

    private void Publish()
    {
        if (entries.Count is 0)
        {
            isOpenSpent = false;
        }

        // Sorted by Rank, then by arrival order within the same state.
        Rows = entries.Values
            .OrderBy(entry => Rank(entry.Row.State))
            .ThenBy(entry => entry.Started)
            .Select(entry => entry.Row)
            .ToList();
    }

    private static FileTransferState State(FileTransferPhase phase) => phase switch
    {
        FileTransferPhase.QueuedPhase => FileTransferState.Queued,
        FileTransferPhase.PausedPhase => FileTransferState.Paused,
        FileTransferPhase.WaitingForDisplayPhase => FileTransferState.WaitingForDisplay,
        FileTransferPhase.Failed failure => new FileTransferState.Failed(failure.Reason),
        _ => FileTransferState.Moving,
    };

    /// <summary>
    /// Any state not listed, such as Failed, sorts last.
    /// </summary>
    private static int Rank(FileTransferState state) => state switch
    {
        FileTransferState.MovingState => 0,
        FileTransferState.PausedState => 1,
        FileTransferState.QueuedState => 2,
        FileTransferState.WaitingForDisplayState => 3,
        _ => 4,
    };

    /// <summary>
    /// Clamps the unsigned count so it fits in a signed long.
    /// </summary>
    private static ByteCount Bytes(ulong count) => new((long)Math.Min(count, long.MaxValue));
}
