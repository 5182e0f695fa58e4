namespace ObdaRix.Domain;

/// <summary>
/// Measures one transfer's bytes and decides when a report of them is due.
/// </summary>
public sealed class FileTransferProgress(
    FileTransferDirection direction,
    string name,
    ulong total,
    FileTransferPriority priority,
    MonotonicInstant now)
{
    public static readonly TimeSpan ReportInterval = TimeSpan.FromSeconds(10);
    private readonly FileTransferDirection direction = direction;
    private readonly string name = name;
    private readonly ulong total = total;
    private readonly FileTransferPriority priority = priority;
    private ulong moved;
    private MonotonicInstant reportedAt = now;

    /// <summary>Which way it moves.</summary>
    public FileTransferDirection Direction => direction;

    public MonotonicInstant StartedAt { get; } = now;

    /// <summary>The batch its reports name, if any.</summary>
    public int? Batch { get; init; }

    public bool IsCancellable { get; init; } = true;

    /// <summary>Whether it is allowed to outrank the picture when the link cannot carry both.</summary>
    public FileTransferPriority Priority => priority;

    /// <summary>Whole percent of its bytes; an empty file is done the moment it is measured.</summary>
    public int Percent => total == 0 ? 100 : (int)(Math.Min(moved, total) * 100d / total);

    /// <summary>
    /// With total zero this is true before anything moves.
    /// </summary>
    public bool IsComplete => moved >= total;

    public void Moved(int bytes)
    {
        // Negative counts are ignored rather than subtracting.
        moved += (ulong)Math.Max(0, bytes);
    }

    public FileTransferSample Sample(int transfer, InstallationId display, FileTransferPhase phase) =>
        new(transfer, display, direction, name, Batch, moved, total, phase, IsCancellable) { IsPrioritized = priority.IsPrioritized };

    /// <summary>True once per interval of measured time; callers check as often as they like.</summary>
    public bool IsDue(MonotonicInstant now)
    {
        // The first report is due one interval after creation; the timer resets from the call, not
        // the schedule.
        if (now - reportedAt < ReportInterval)
        {
            return false;
        }

        reportedAt = now;
        return true;
    }
}
