namespace ObdaRix.Domain;

public sealed class FileTransferBatches
{
    private readonly List<Batch> batches = [];

    /// <summary>
    /// How long a batch lives without new activity before its detail is dropped.
    /// </summary>
    public static readonly TimeSpan Linger = TimeSpan.FromSeconds(10);

    /// <summary>True while nothing is tracked.</summary>
    public bool IsEmpty => batches.Count == 0;

    public void Clear() => batches.Clear();

    /// <summary>The tracked folder <paramref name="parent"/> lies inside; a folder counts as inside itself.</summary>
    public FileTransferMembership Join(IReadOnlyList<string> parent, MonotonicInstant now)
    {
        // Only a batch still open can take a member; one quiet past Linger is skipped even before
        // Heads drops it.
        var batch = batches.Find(batch => batch.IsOpen(now) && Contains(batch.Folder, parent));
        if (batch is null)
        {
            // No tracked folder holds this parent, so the member stands alone with no batch and
            // not cancelled.
            return default;
        }

        if (batch.IsCancelled)
        {
            // A member joining a cancelled batch gets no batch id and is told it is cancelled, so
            // it never starts; LastLive is left alone and the batch can still expire.
            return new(null, IsRefused: true);
        }

        // Joining counts as activity and keeps the batch open for another Linger.
        batch.LastLive = now;
        return new(batch.Id, IsRefused: false);
    }

    /// <summary>Starts tracking a batch for the folder <paramref name="folder"/>.</summary>
    public void Open(int id, string name, IReadOnlyList<string> folder, FileTransferPriority priority, MonotonicInstant now)
    {
        batches.Add(new Batch(id, name, folder, priority) { LastLive = now });
    }

    /// <summary>The priority of the tracked batch, or null when it is not tracked.</summary>
    public FileTransferPriority? PriorityOf(int id)
    {
        return batches.Find(batch => batch.Id == id)?.Priority;
    }

    /// <summary>Remembers the batch's measured size so it can be reported against the whole batch.</summary>
    public void Measured(int id, ulong total)
    {
        var batch = batches.Find(batch => batch.Id == id);
        if (batch is not null)
        {
            batch.Total = total;
        }
    }

    /// <summary>
    /// Records that the batch moved more than its measured total. True only the first time for
    /// that total.
    /// </summary>
    public bool Outgrew(int id, ulong moved)
    {
        var batch = batches.Find(batch => batch.Id == id);
        // An unmeasured batch compares against zero, so any movement outgrows it; comparing
        // OutgrownTotal with Total makes a new Measured total able to fire once more.
        if (batch is null || moved <= (batch.Total ?? 0) || batch.OutgrownTotal == batch.Total)
        {
            return false;
        }

        batch.OutgrownTotal = batch.Total;
        return true;
    }

    /// <summary>Keeps a member that finished with no later frame, so the batch can still report it.</summary>
    public void Ended(FileTransferSample member, MonotonicInstant now)
    {
        var batch = batches.Find(batch => batch.Id == member.Batch);
        if (batch is null)
        {
            return;
        }

        // Bytes are added, so a member must be ended only once or its bytes count twice.
        batch.EndedBytes += member.Done;
        batch.LastLive = now;

        // The first reason a member failed is kept for the batch.
        if (member.Phase is FileTransferPhase.Failed ended)
        {
            batch.Failure ??= ended.Reason;
        }
    }

    /// <summary>
    /// True when there was something to cancel.
    /// </summary>
    public bool Cancel(int id, MonotonicInstant now)
    {
        // Only an open batch not yet cancelled can be cancelled, so a second call returns false.
        var batch = batches.Find(batch => batch.Id == id && !batch.IsCancelled && batch.IsOpen(now));
        if (batch is null)
        {
            return false;
        }

        batch.IsCancelled = true;
        batch.LastLive = now;
        return true;
    }

    /// <summary>
    /// One head per unreported batch, summed over its members; batches quiet for longer than
    /// <see cref="Linger"/> are dropped.
    /// </summary>
    public IReadOnlyList<FileTransferSample> Heads(
        InstallationId display,
        IReadOnlyList<FileTransferSample> running,
        MonotonicInstant now)
    {
        // Batches still named by a running sample stay alive even with no new Join or Ended.
        var liveBatches = running.Where(sample => sample.Batch is not null).Select(sample => sample.Batch).ToHashSet();
        var heads = new List<FileTransferSample>();
        // Iterates a copy because closed batches are removed inside the loop.
        foreach (var batch in batches.ToList())
        {
            if (liveBatches.Contains(batch.Id))
            {
                batch.LastLive = now;
            }

            var open = batch.IsOpen(now);
            if (!open)
            {
                // A closed batch is removed yet still reported below this one time, so its final
                // phase goes out.
                batches.Remove(batch);
            }

            if (batch.IsReported)
            {
                continue;
            }

            // Cancelled wins over failure; failure and done are only settled once the batch has
            // gone quiet, since a new member could still arrive while open.
            var phase = batch switch
            {
                { IsCancelled: true } => FileTransferPhase.Cancelled,
                { Failure: { } reason } when !open => new FileTransferPhase.Failed(reason),
                _ when !open => FileTransferPhase.Done,
                _ => FileTransferPhase.Moving,
            };
            // An ended head is sent once; later calls skip it while it is still tracked.
            batch.IsReported = phase.HasEnded;
            // Without a measured total, the total is guessed as ended bytes plus each running
            // member's larger of total and done, e.g. 100 ended plus members (50,20) and (10,30)
            // gives 180.
            var total = batch.Total
                ?? running.Where(sample => sample.Batch == batch.Id).Aggregate(batch.EndedBytes, (sum, sample) => sum + Math.Max(sample.Total, sample.Done));
            heads.Add(new(batch.Id, display, FileTransferDirection.Upload, batch.Name, batch.Id, batch.EndedBytes, total, phase, IsCancellable: true) { IsPrioritized = batch.Priority.IsPrioritized });
        }

        return heads;
    }

    private static bool Contains(IReadOnlyList<string> folder, IReadOnlyList<string> parent)
    {
        // Prefix match ignoring case: folder [a,b] contains [A,B,c] and [a,b] itself but not [a].
        return parent.Count >= folder.Count && folder.Select((name, index) => string.Equals(name, parent[index], StringComparison.OrdinalIgnoreCase)).All(same => same);
    }

    private sealed class Batch(int id, string name, IReadOnlyList<string> folder, FileTransferPriority priority)
    {
        public int Id { get; } = id;

        public FileTransferPriority Priority { get; } = priority;

        public string Name { get; } = name;

        public IReadOnlyList<string> Folder { get; } = folder;
        public ulong? Total { get; set; }
        // Set when the batch ran bigger than its measured total; the total that turned out wrong.
        public ulong? OutgrownTotal { get; set; }
        // Bytes of members that have finished, kept so the batch still counts them after
        // their frames have stopped.
        public ulong EndedBytes { get; set; }

        // The reason a member stopped, kept until the batch is reported.
        public FileTransferFailure? Failure { get; set; }

        /// <summary>The last frame or status that named this batch as its parent.</summary>
        public MonotonicInstant LastLive { get; set; }
        public bool IsCancelled { get; set; }
        public bool IsReported { get; set; }

        public bool IsOpen(MonotonicInstant now)
        {
            // Open through exactly Linger after the last activity, closed after.
            return now - LastLive <= Linger;
        }
    }
}
