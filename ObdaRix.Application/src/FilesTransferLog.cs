using System;
using System.Collections.Generic;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Keeps the progress of the live transfers to one display and writes their starts, pauses, progress and ends to the log.
/// </summary>
internal sealed class FilesTransferLog
{
    private readonly ILog log;
    private readonly IClock clock;
    private readonly Domain.InstallationId display;
    private readonly List<Domain.FileTransferSample> ended;
    /// <summary>
    /// Sorted by transfer number, so each beat lists the live transfers in the order they were
    /// started.
    /// </summary>
    private readonly SortedDictionary<int, Domain.FileTransferProgress> live = new();
    private readonly System.Func<int> nextNumber;
    /// <summary>
    /// Set by the first pause note and cleared on each beat, so a run of pauses writes one line per
    /// beat rather than one per call.
    /// </summary>
    private bool isPauseTold;

    public FilesTransferLog(ILog log, IClock clock, Domain.InstallationId display, System.Func<int> nextNumber, List<Domain.FileTransferSample> ended)
    {
        this.log = log;
        this.clock = clock;
        this.display = display;
        this.nextNumber = nextNumber;
        this.ended = ended;
    }

    /// <summary>Starts the progress of a send under the transfer number that will name it everywhere, and writes that it did.</summary>
    public int Started(Domain.FileTransferDirection direction, string name, ulong total, Domain.FileTransferPriority priority)
    {
        // The number comes from the shared counter, so uploads never reuse a number across this
        // log's lifetime.
        int transfer = nextNumber();
        Started(transfer, new Domain.FileTransferProgress(direction, name, total, priority, clock.Now));
        return transfer;
    }

    /// <summary>Starts the progress of a download under the number the display keeps it by, which is the one in its picture and in the messages about it.</summary>
    public void Started(int transfer, Domain.FileTransferProgress progress)
    {
        // A download restarted under the same number replaces the old progress instead of adding a
        // second entry.
        live[transfer] = progress;
        Write($"{Title(transfer, progress.Direction)} started{(progress.Priority.IsPrioritized ? ", prioritized" : "")}");
    }

    /// <summary>Writes that someone changed the priority of one running transfer.</summary>
    /// <remarks>Unknown to this log means the transfer is already gone, so there is nothing to write.</remarks>
    public void Prioritized(int transfer, bool prioritized)
    {
        if (live.TryGetValue(transfer, out var progress))
            Write($"{Title(transfer, progress.Direction)} {(prioritized ? "prioritized" : "unprioritized")} by the person");
    }

    /// <summary>
    /// Null once the transfer has ended or was never started here.
    /// </summary>
    public Domain.FileTransferProgress? this[int transfer] => live.GetValueOrDefault(transfer);

    /// <summary>The report to send about the live transfer.</summary>
    public Domain.FileTransferSample Sample(int transfer, Domain.FileTransferPhase phase)
        => live[transfer].Sample(transfer, display, phase);

    public void Moved(int transfer, int bytes)
    {
        // Bytes for a transfer already ended are dropped.
        if (live.TryGetValue(transfer, out var progress)) progress.Moved(bytes);
    }

    /// <summary>Seals the record and ends the transfer: the diagnostics note in the log, the sample the session reports it with.</summary>
    public void Ended(int transfer, Domain.FileTransferPhase end, string outcome)
    {
        // Only a live transfer gets a sample in the shared ended list; a second end for the same
        // number does nothing.
        if (!live.TryGetValue(transfer, out var progress)) return;
        ended.Add(progress.Sample(transfer, display, end));
        Stopped(transfer, outcome);
    }

    public void Stopped(int transfer, string outcome)
    {
        // Stopped without Ended writes the log line but leaves no sample, for transfers that need
        // no report.
        if (!live.Remove(transfer, out var progress)) return;
        // Rounded to whole seconds, so a transfer of 2.6 s is written as 3 s.
        double seconds = Math.Round((clock.Now - progress.StartedAt).TotalSeconds);
        Write($"{Title(transfer, progress.Direction)} ended: {outcome} after {seconds:0} s at {progress.Percent} %");
    }

    public void Paused(Domain.FileTransferGovernor governor)
    {
        if (isPauseTold) return;
        isPauseTold = true;
        Write($"Files to {display} pause: the picture needs the link (allowance {governor.Allowance.Megabits:0} Mbit/s)");
    }

    /// <summary>One report per moment the transfers are due to be looked at, listing each and what it is held for.</summary>
    /// <remarks>The live transfers, in the number order they were started in.</remarks>
    public void Beat(Domain.FileTransferGovernor governor, System.Func<int, Domain.MonotonicInstant, bool> isAnswered)
    {
        // Cleared first so the next pause after this beat is written again.
        isPauseTold = false;
        var now = clock.Now;
        foreach (var (transfer, progress) in live)
            if (progress.IsDue(now))
            {
                bool prioritized = progress.Priority.IsPrioritized;
                // Reasons are checked in order: no answer from the display outranks the governor,
                // and a held picture reads as held rather than paused.
                string reason = !isAnswered(transfer, now) ? ", unanswered"
                    : !governor.MayMove(now, prioritized) ? (governor.IsHeld ? ", held" : ", paused")
                    : prioritized ? ", prioritized" : "";
                Write($"{Title(transfer, progress.Direction)}: {progress.Percent} %, content at {governor.Allowance.Megabits:0} of {governor.Ceiling.Megabits:0} Mbit/s{reason}");
            }
    }

    /// <summary>A sync-root failure as the phase a failed transfer ends in.</summary>
    public static Domain.FileTransferPhase Failed(SyncRootFailure failure) => new Domain.FileTransferPhase.Failed(failure switch
    {
        SyncRootFailure.Offline => Domain.FileTransferFailure.Disconnected,
        SyncRootFailure.NoSpace => Domain.FileTransferFailure.NoSpace,
        SyncRootFailure.TooLarge => Domain.FileTransferFailure.TooLarge,
        SyncRootFailure.Denied => Domain.FileTransferFailure.Denied,
        SyncRootFailure.Changed => Domain.FileTransferFailure.Changed,
        _ => Domain.FileTransferFailure.Other
    });

    private string Title(int transfer, Domain.FileTransferDirection direction) => direction == Domain.FileTransferDirection.Upload ? $"Upload {transfer} to {display}" : $"Download {transfer} from {display}";
    private void Write(string line) => log.Write(LogLevel.Info, "files", line);
}
