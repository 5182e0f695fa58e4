using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// One stream of files for the connection being talked to right now.
/// </summary>
internal sealed class FilesConnection
{
    // Enough to show a folder's contents while the one the displayed operation wants is
    // answered.
    private const int MetadataLimit = 4;
    // Two files moving at once share what their receivers return; nothing measured
    // says whether three would be better.
    private const int UploadLimit = 2;
    // A byte range can get no closer than this.
    private const ulong Alignment = 4096;
    private const int ConflictNameAttempts = 100;
    // Reads a prioritized download may have in flight at once.
    private const int ReadsInFlight = 8;
    private const ulong MaximumRead = 1048576;
    private const ulong MaximumContent = 262144;
    private static readonly TimeSpan BucketRetry = TimeSpan.FromMilliseconds(20);

    private readonly IFilesChannels channels;
    private readonly IClock clock;
    private readonly string computerName;
    private readonly FilesConnectionHooks hooks;
    private readonly Queue<QueuedUpload> waitingUploads;
    private readonly FileTransferDefault linkDefault;
    private int metadataOpen;
    private MonotonicInstant? heardAt;
    private bool isClosed;
    private bool isPumping;

    // Bytes moved, for reading beside the gauge on a closed link.
    public FilesTally Tally { get; } = new();

    // Requests and the opens carrying them are matched by id, not by where a chunk's
    // bytes belong - two open reads can be writing into the same part of a file.
    private readonly Dictionary<long, Awaited> replies = new();
    private readonly Queue<(Func<long, FilesRequest>, Action<FilesReply>, int? Transfer)> metadata = new();
    private readonly List<Download> downloads = [];
    private readonly Dictionary<long, Read> reads = [];
    // What we've been answered, so a fetch doesn't ask for a file's metadata twice.
    private readonly Dictionary<(uint Root, ulong Item), string> versions = [];
    // Several fetches for the same file share one record, so the same file's
    // neighbouring pieces travel as one download.
    private readonly Dictionary<(uint Root, ulong Item), FileDownload> fileDownloads = [];
    // What to ask the display to stop early.
    private readonly Queue<long> cancels = [];
    private readonly List<Upload> uploads = [];
    private readonly HashSet<long> cancelledUploads = [];

    public FilesConnection(
        IFilesChannels channels, EngineFiles handle, FileTransferGovernor governor,
        IClock clock, string computerName, Queue<QueuedUpload> waitingUploads,
        FileTransferDefault linkDefault, FilesConnectionHooks hooks, FilesTransferLog log)
    {
        this.channels = channels;
        Handle = handle;
        Governor = governor;
        this.clock = clock;
        this.computerName = computerName;
        this.waitingUploads = waitingUploads;
        this.linkDefault = linkDefault;
        this.hooks = hooks;
        Log = log;
    }

    public EngineFiles Handle { get; }

    // What this link may move and how fairly - one for the whole connection, so
    // dragging three files doesn't make them worth three files' worth of it between
    // them, and a long move and a chunk fetch share what it allows.
    public FileTransferGovernor Governor { get; }

    public FilesTransferLog Log { get; }

    public void List(IFolderListing listing) => ListAll(listing.Folder, (outcome, entries) =>
    {
        if (entries is not null) listing.Complete(entries);
        else listing.Fail(Failure(outcome));
    });

    // Every page of a folder's listing, read to its end; [done] is called once with the
    // whole ([entries]) or with why the listing couldn't be had. A page asks only when
    // the previous one arrived.
    public void ListAll(FileLocation folder, Action<string, IReadOnlyList<FileEntry>?> done)
    {
        List<FileEntry> entries = new();
        void Page(long? cursor) => Ask(id => Addressed(id, "list", folder) with { Cursor = cursor }, reply =>
        {
            // The first page that fails ends the listing, and the entries read so far are dropped.
            if (reply.Outcome != "ok") { done(reply.Outcome, null); return; }
            foreach (var item in reply.Items ?? Array.Empty<FileItem>())
            {
                // Every listed item's version is remembered, so later fetches of it skip the
                // `stat`.
                Remember(folder.Root, item);
                entries.Add(Entry(item));
            }
            // Ask the next page only once this one arrives, so a listing's requests to
            // one connection never grow past the one being read.
            if (reply.Next is { } next)
            {
                Page(next);
                return;
            }
            done(reply.Outcome, entries);
        });
        Page(null);
    }

    // Moving is a rename with somewhere different to go, so one request covers both.
    public void Change(IItemChange change)
    {
        FileLocation item = change.Item;
        Func<long, FilesRequest> request;
        if (change.NewParent is null)
            request = id => Addressed(id, "trash", item);
        else if (change.NewName is { } name && change.NewParent.Root == item.Root && FilesLimits.IsValidName(name))
        {
            FileLocation to = change.NewParent;
            request = id => Addressed(id, "rename", item) with
            {
                To = new FileDestination(to.Path.ToArray(), to.Item, name)
            };
        }
        else
        {
            change.Fail(SyncRootFailure.Refused);
            return;
        }
        Ask(request, reply =>
        {
            // Trashing an item that is already gone leaves it where it should be, which
            // is gone.
            if (reply.Outcome == "ok"
                || (change.NewParent is null && reply.Outcome == "notFound"))
            {
                change.Complete();
                return;
            }
            Tally.Failures++;
            change.Fail(Failure(reply.Outcome));
        });
    }

    public void Heard() => heardAt = clock.Now;

    public void Received(FilesReply reply)
    {
        // A reply for an upload cancelled on the display is swallowed here, which releases its id
        // for reuse. It never reaches the replies table.
        if (cancelledUploads.Remove(reply.Id)) return;
        // A reply that finds nothing waiting is one addressed to a request nothing here
        // knows of - this connection is not the conversation they think it is.
        if (!replies.Remove(reply.Id, out Awaited? awaited))
        {
            hooks.Broken($"a reply to request {reply.Id}, which is not open");
            return;
        }
        awaited.Answer(reply);
        // Finishing an open read is what lets the next in line go.
        Pump();
    }

    public bool SendFilesAsk() => channels.Send(Handle, FilesAsk.Kind, ControlMessages.Serialize(new FilesAsk())) == FilesSendResult.Sent;

    // The display side has gone; anything still waiting on it will never get an answer,
    // and anything waiting to go out will keep the lane's queue occupied forever unless
    // it's dropped.
    public void Close()
    {
        // The channel is closed before transfers are ended, so nothing ended here can send on it.
        channels.Close(Handle);
        EndTransfers();
        // Callbacks are gathered before both tables are cleared, and run only afterwards. Anything
        // they ask for lands in cleared tables, and Pump returns at once because isClosed is set.
        // Queued metadata never went out, so it has no id and is answered with 0.
        List<(long, Action<FilesReply>)> waiting =
            [.. replies.Select(entry => (entry.Key, entry.Value.Answer)),
               .. metadata.Select(waiting => ((long)0, waiting.Item2))];
        replies.Clear();
        metadata.Clear();
        foreach ((long id, var answer) in waiting)
            answer(new FilesReply(id, "cancelled", null));
    }

    // Whoever asked hears what they expect in every outcome, including the display going
    // away.
    private void Ask(Func<long, FilesRequest> request, Action<FilesReply> reply, int? transfer = null)
    {
        metadata.Enqueue((request, answer =>
        {
            metadataOpen--;
            reply(answer);
        }, transfer));
        Pump();
    }

    private bool SendMetadata()
    {
        while (metadataOpen < MetadataLimit && metadata.TryPeek(out var waiting))
        {
            // One that doesn't go out this time waits in the queue like any other, in
            // the same order, instead of being put on the wire only to forget about it.
            if (!Send(waiting.Item1(NextId()), waiting.Item2, waiting.Transfer)) return true;
            metadata.Dequeue();
            metadataOpen++;
        }
        // Returns true only when the lane refused something. Reaching the open limit just leaves
        // the rest queued and reports false.
        return false;
    }

    private bool Send(FilesRequest request, Action<FilesReply>? reply, int? transfer = null)
    {
        if (channels.Send(Handle, FilesRequest.Kind, ControlMessages.Serialize(request))
            != FilesSendResult.Sent) return false;
        // The reply is registered only after the lane accepts the request. A refused request
        // leaves no entry that could wait forever.
        if (reply != null) replies[request.Id] = new(reply, transfer, clock.Now);
        Tally.Requests++;
        return true;
    }

    // Ids are kept below the 32-bit limit and checked against both outstanding
    // conversations on that side, so one still open from before the wrap can't be
    // misread as an answer to a new request.
    private long lastId;
    private long NextId()
    {
        // Ids cycle through 1 to uint.MaxValue and never reach 0. For example, 4294967295 %
        // 4294967295 + 1 = 1, so the counter wraps to 1 instead of 0.
        do
            lastId = lastId % uint.MaxValue + 1;
        while (replies.ContainsKey(lastId) || IsUploadOpen(lastId));
        return lastId;
    }

    // The last version each file was answered with, so a fetch can be matched up with
    // the version its ranges ask for.
    private void Remember(uint root, FileItem item) => versions[(root, item.Id)] = item.Version;

    private static FilesRequest Addressed(long id, string op, FileLocation location) => new(id, op,
        location.Root, location.Path.ToArray(), location.Item);

    internal static FileEntry Entry(FileItem item) =>
        new(item.Id, item.Name, item.Kind == "folder", item.Size ?? 0, Time(item.Modified),
            Time(item.Created), item.Hidden ?? false, item.ReadOnly ?? false);

    // Nanoseconds since 1970 are what this wire means by a time. A `DateTimeOffset` has
    // only 100ns ticks, so the last two places don't round-trip.
    private static DateTimeOffset Time(long nanoseconds) =>
        DateTimeOffset.UnixEpoch.AddTicks(nanoseconds / 100);

    /// <summary>
    /// Multiplies back up, so a time read with Time always comes back as a multiple of 100 ns.
    /// </summary>
    private static long Nanoseconds(DateTimeOffset time) => (time - DateTimeOffset.UnixEpoch).Ticks * 100;

    private static SyncRootFailure Failure(string outcome) => outcome switch
    {
        "cancelled" => SyncRootFailure.Offline,
        "notFound" => SyncRootFailure.NotFound,
        "moved" => SyncRootFailure.Moved,
        "changed" => SyncRootFailure.Changed,
        "exists" => SyncRootFailure.Exists,
        "conflict" => SyncRootFailure.Conflict,
        "denied" => SyncRootFailure.Denied,
        "noSpace" => SyncRootFailure.NoSpace,
        "tooLarge" => SyncRootFailure.TooLarge,
        "invalid" => SyncRootFailure.Invalid,
        _ => SyncRootFailure.Failed,
    };

    private static bool IsStale(string outcome) =>
        outcome is "notFound" or "moved" or "changed";

    // How long a file's record stays with no fetch asking for it before it counts as
    // done.
    static readonly TimeSpan RangeGap = TimeSpan.FromSeconds(1);

    public void Fetch(IFileFetch fetch)
    {
        // The fetch's range is widened to whole 4096-byte blocks and then capped at the file size.
        // For example, offset 5000 and length 100 give start 4096 and end 8192. With a 6000-byte
        // file, the end becomes 6000.
        ulong start = fetch.Offset / Alignment * Alignment;
        // A file whose end isn't aligned has part of its last sector past the end, and
        // the client zero-fills it - so that part is never asked for.
        ulong end = Math.Min(fetch.FileSize, (fetch.Offset + fetch.Length + Alignment - 1)
            / Alignment * Alignment);
        FileLocation location = fetch.File;
        var key = (location.Root, location.Item);
        if (!fileDownloads.TryGetValue(key, out FileDownload? file))
        {
            var priority = new FileTransferPriority(linkDefault);
            int transfer = Log.Started(FileTransferDirection.Download,
                location.Path.LastOrDefault() ?? "", fetch.FileSize, priority);
            // Fetches of the same file share one transfer entry in the log, keyed by root and
            // item.
            file = fileDownloads[key] = new(key, transfer, priority);
        }
        // The download ends when its last read lands, or as the file idles with no
        // fetch left.
        file.Fetches++;
        var download = new Download(fetch, start, end, file);
        downloads.Add(download);
        // A file whose version we've been given before asks for its ranges straight
        // away. Otherwise, a `stat` goes first - waiting behind whatever else the
        // display is doing.
        if (versions.TryGetValue(key, out string? version))
        {
            download.Version = version;
            // A version learned earlier is reused, so ranges can be asked for without another
            // `stat`.
            Pump();
        }
        else Ask(id => Addressed(id, "stat", location), reply =>
        {
            // Stopped before the `stat` came back.
            if (download.IsGone) return;
            // Any outcome other than "ok" fails only this fetch. Other fetches of the same file go
            // on.
            if (reply.Outcome != "ok") { Fail(download, reply.Outcome); return; }
            // A placeholder whose size this client has moved past can't be read back
            // meaningfully, so the application is told the placeholder is stale instead.
            if (reply.Item is not { } item || item.Size != fetch.FileSize)
            { Fail(download, reply.Outcome == "ok" ? "changed" : reply.Outcome); return; }
            Remember(location.Root, item);
            download.Version = item.Version;
        }, file.Transfer);
    }

    public void CancelFetch(IFileFetch fetch)
    {
        // Copied first, because Drop removes from `downloads` while this loop walks it.
        foreach (Download download in downloads.Where(download => download.Fetch == fetch).ToList())
        {
            Drop(download);
            FetchEnded(download, FileTransferPhase.Cancelled, "cancelled");
        }
        Pump();
    }

    public void Content(uint request, ulong offset, byte[] chunk)
    {
        var length = (ulong)chunk.Length;
        // Bytes must arrive in order and inside the range asked for: each chunk has to start
        // exactly where the last one ended, and none may run past the read's end. The read is
        // still looked up after its download was dropped, so bytes already on their way are still
        // checked before being thrown away.
        if (!reads.TryGetValue(request, out Read? read) || offset != read.Next || offset + length > read.End)
        {
            hooks.Broken("content outside an open read");
            return;
        }
        read.Next += length;
        Tally.BytesIn += chunk.Length;
        // A fetch that was cancelled while its bytes were still coming, or a file that
        // failed in the meantime; nothing left to say those bytes were for.
        if (read.Download.IsGone) return;
        Log.Moved(read.Download.File.Transfer, chunk.Length);
        if (!read.Download.Fetch.Write(offset, chunk))
        {
            // The application has given up; tell the other machine to stop sending, and
            // don't let anything else become of bytes that are no longer wanted.
            Drop(read.Download);
            FetchEnded(read.Download, FileTransferPhase.Cancelled, "cancelled");
            Pump();
        }
    }

    private bool AskReads(MonotonicInstant now)
    {
        var waiting = false;
        foreach (var download in downloads.Where(download => download is { Version: not null, IsGone: false }))
        {
            var prioritized = download.File.Priority.IsPrioritized;
            while (download.Next < download.End && reads.Count < ReadLimit(prioritized))
            {
                // Each read asks for at most 1 MiB. A 3 MiB range goes out as three reads,
                // allowing for the read limit and the budget.
                ulong size = Math.Min(MaximumRead, download.End - download.Next);
                // The budget's used by whatever asking succeeds here, prioritized or
                // not.
                if (!Governor.TryTake((int)size, now, prioritized)) { waiting = true; break; }
                // Ends at the download's end - its last range never asks past it.
                var read = new Read(download, download.Next, download.Next + size);
                FileLocation location = download.Fetch.File;
                FilesRequest request = Addressed(NextId(), "read", location) with
                {
                    Version = download.Version,
                    Offset = read.Start,
                    Length = (long)size,
                };
                // A refused send means the lane is full, so nothing else is tried this pump. The
                // budget already taken for this read is not handed back.
                if (!Send(request, reply => ReadDone(request.Id, read, reply),
                    download.File.Transfer)) return true;
                reads[request.Id] = read;
                // The download moves forward only once the read is on the wire.
                download.Next += size;
                download.ReadsOpen++;
            }
        }
        return waiting;
    }

    private int ReadLimit(bool prioritized) => prioritized ? ReadsInFlight : Governor.ReadsInFlight;

    private void ReadDone(long id, Read read, FilesReply reply)
    {
        // The read is removed before any early return, so a dropped download's reads stop counting
        // against the read limit.
        reads.Remove(id);
        Download download = read.Download;
        download.ReadsOpen--;
        if (download.IsGone) return;
        // The read's whole range must have been answered, or the file changed since its
        // `stat` told us what it was.
        if (reply.Outcome != "ok" || read.Next != read.End)
        { Fail(download, reply.Outcome == "ok" ? "changed" : reply.Outcome); return; }
        // Done when no bytes are outstanding on this download.
        if (!(download.Next >= download.End && download.ReadsOpen == 0)) return;
        downloads.Remove(download);
        download.IsGone = true;
        download.Fetch.Finish();
        Tally.Downloads++;
        FetchEnded(download, FileTransferPhase.Done, "done");
    }

    private void Fail(Download download, string outcome)
    {
        Drop(download);
        Tally.Failures++;
        download.Fetch.Fail(Failure(outcome));
        FetchEnded(download, FilesTransferLog.Failed(Failure(outcome)), $"failed ({outcome})");
        // A target that has moved can still have perfectly good relatives - its parent
        // most of all - so a rejection that could be about the parent says so too.
        if (IsStale(outcome) && download.Fetch.File.Path.Count > 0)
        {
            // The parent is the path without its last part. An item at the root has no path, so no
            // parent is reported.
            var path = download.Fetch.File.Path;
            hooks.Stale(new FileLocation(download.Fetch.File.Root, path.Take(path.Count - 1).ToList(), 0ul));
        }
    }

    // What the person said to stop a download in its detail: every fetch still waiting
    // fails as cancelled by the person, and the file is ended as what the person
    // intended rather than as a failure. Reports whether there was any such transfer.
    private bool CancelDownload(int transfer)
    {
        FileDownload? file = fileDownloads.Values.FirstOrDefault(file => file.Transfer == transfer);
        if (file is null) return false;
        // Copied first, because Drop changes `downloads` while this loop walks it.
        foreach (Download pending in downloads.Where(download => download.File == file).ToList())
        {
            Drop(pending);
            pending.Fetch.Fail(SyncRootFailure.CancelledByPerson);
        }
        // The file ends at once, without going through FetchEnded, so its count of fetches is not
        // used here.
        EndFile(file, FileTransferPhase.Cancelled, "cancelled by the person");
        // What this frees out of the budget is what deferred work was waiting on.
        Pump();
        return true;
    }

    // Ends a fetch's hand in the file. The first ending other than done that is recorded
    // is the one that stands, and is what the file ends as once no fetch is left.
    private void FetchEnded(Download download, FileTransferPhase end, string outcome)
    {
        FileDownload file = download.File;
        file.Fetches--;
        // Only the first ending that isn't "done" is kept. Later cancels or failures don't
        // overwrite it.
        if (end is not FileTransferPhase.DonePhase) file.End ??= (end, outcome);
        if (file.Fetches > 0) return;
        if (file.End is not null) { EndFile(file, file.End.Value.End, file.End.Value.Outcome); return; }
        // The record stays until [RangeGap] passes with nothing else of it asked for,
        // unless the log already has the whole of it.
        if (Log[file.Transfer]?.IsComplete ?? true) EndFile(file, FileTransferPhase.Done, "done");
        else file.IdleSince = clock.Now;
    }

    // A file nothing has asked for in [RangeGap] counts as done.
    private void EndIdleDownloads(MonotonicInstant now)
    {
        foreach (FileDownload file in fileDownloads.Values
            .Where(file => file.Fetches == 0 && now - file.IdleSince >= RangeGap).ToList())
            EndFile(file, FileTransferPhase.Done, "done");
    }

    private void EndFile(FileDownload file, FileTransferPhase end, string outcome)
    {
        fileDownloads.Remove(file.Key);
        Log.Ended(file.Transfer, end, outcome);
    }

    /// <summary>
    /// A file counts as queued when the read limit is reached and none of its own reads are in
    /// flight.
    /// </summary>
    private bool IsQueued(FileDownload file) => reads.Count >= ReadLimit(file.Priority.IsPrioritized)
        && downloads.Where(download => download.File == file).All(download => download.ReadsOpen == 0);

    // What the person asked for nothing more of; its reads still open are cancelled on
    // the display.
    private void Drop(Download download)
    {
        download.IsGone = true;
        downloads.Remove(download);
        // The reads stay in `reads` until their replies arrive, so late content is still matched
        // and checked. Only a cancel is queued for each.
        foreach (long id in reads.Where(entry => entry.Value.Download == download).Select(entry => entry.Key))
            cancels.Enqueue(id);
    }

    public bool HasTransfers => fileDownloads.Count > 0 || uploads.Count > 0;

    // Something of ours is still going to need more of what this link carries: a
    // download while any of its ranges hasn't gone out, an upload while it is sending.
    public bool IsWaiting =>
        downloads.Any(download => download.Next < download.End)
        || uploads.Any(upload => upload.IsSending);

    // Drives whatever is paced: chunks and reads bounded by what the bucket holds.
    public void Pump()
    {
        // Bytes written during a pump can complete a fetch synchronously, which
        // pumps again; the outer pump carries on from where the state lets it.
        if (isClosed || isPumping) return;
        isPumping = true;
        try
        {
            StartUploads();
            SendCancels();
            // Mutating commands ahead of bytes, and metadata ahead of both.
            SendMetadata();
            MonotonicInstant now = clock.Now;
            // Both are evaluated, with `|` rather than `||`, so uploads and reads each get their
            // turn even when the other already reports waiting.
            bool paced = SendChunks(now) | AskReads(now);
            // Cancels and metadata go out a second time. Cancels queued while sending chunks, such
            // as for an unreadable file, and metadata queued by replies handled during this pump
            // get out now instead of waiting for the next pump.
            bool refused = SendCancels() | SendMetadata();
            if (refused || paced && !Governor.IsHeld)
            {
                // Work waiting only on the budget checks back once it has refilled; a lane
                // that refused something, or bytes already read and waiting on it, check
                // back soon.
                TimeSpan wait = !refused && !uploads.Any(upload => upload.Pending > 0) ? Governor.Wait(now) : BucketRetry;
                // Never waits less than BucketRetry (20 ms), even if the budget says it would
                // refill sooner.
                hooks.WakeIn(wait > BucketRetry ? wait : BucketRetry);
            }
        }
        finally { isPumping = false; }
    }

    // [Send] just puts back the ones that don't fit in the connection's waiting-room
    // this time.
    private bool SendCancels()
    {
        while (cancels.TryPeek(out long target))
        {
            if (!Send(new FilesRequest(NextId(), "cancel", null, null, null, Request: target),
                null)) return true;
            cancels.Dequeue();
        }
        return false;
    }

    // Samples one record per file currently in flight - a hydration's ranges share one, so a
    // file with several outstanding counts as one transfer here too.
    public List<FileTransferSample> Samples(MonotonicInstant now)
    {
        // Idle files are ended first, so a file past RangeGap is not sampled as still running.
        EndIdleDownloads(now);
        List<FileTransferSample> samples = new();
        samples.AddRange(fileDownloads.Values.Select(file => Sample(file.Transfer, IsQueued(file), now)));
        samples.AddRange(uploads.Select(upload => (Upload: upload, Sample: Sample(upload.Transfer, false, now))).Select(
            entry => entry.Sample with { IsCancellable = entry.Upload.IsCancellable }));
        return samples;
    }

    public bool IsAnswered(int transfer, MonotonicInstant now) => FileTransferPhase.IsAnswered(
        replies.Values.Where(awaited => awaited.Transfer == transfer).Select(awaited => (MonotonicInstant?)awaited.SentAt)
            .Append(uploads.Find(upload => upload.Transfer == transfer)?.UntakenSince).Min(),
        heardAt, now);

    public FileTransferPriority? PriorityOf(int transfer) => Log[transfer]?.Priority;

    // A row names a transfer, or a batch of uploads.
    public void Prioritized(int row, bool prioritized)
    {
        // A row can match a download's transfer, an upload's own transfer, or every upload in a
        // batch.
        foreach (int transfer in fileDownloads.Values.Select(static file => file.Transfer).Where(id => id == row)
            .Concat(uploads.Where(upload => upload.Transfer == row || upload.Queued.Batch == row)
                .Select(static upload => upload.Transfer)))
            Log.Prioritized(transfer, prioritized);
        Pump();
    }

    private FileTransferSample Sample(int transfer, bool isQueued, MonotonicInstant now)
    {
        bool prioritized = PriorityOf(transfer)?.IsPrioritized ?? false;
        var phase = FileTransferPhase.Running(IsAnswered(transfer, now), isQueued, Governor.MayMove(now, prioritized));
        return Log.Sample(transfer, phase) with
        {
            // A background item can be held back from moving while the picture goes
            // first, and says so.
            IsSlowedForPicture = !prioritized && Governor.HoldsBackContent,
        };
    }

    private void EndTransfers()
    {
        isClosed = true;
        foreach (Download download in downloads)
        {
            // Marked gone first, so replies or content that still arrive find nothing to write to.
            download.IsGone = true;
            download.Fetch.Fail(SyncRootFailure.Offline);
        }
        // Every file ends with the gone connection - failed while fetches still wanted it,
        // done when it was only idling.
        foreach (FileDownload file in fileDownloads.Values.ToList())
        {
            // A file with fetches still counting on it fails. One only idling ends as done.
            bool stillFetching = file.Fetches > 0;
            EndFile(file, stillFetching ? FilesTransferLog.Failed(SyncRootFailure.Offline) : FileTransferPhase.Done,
                stillFetching ? "failed (connection closed)" : "done");
        }
        downloads.Clear();
        reads.Clear();
        foreach (Upload upload in uploads)
        {
            upload.IsGone = true;
            // Stopped rather than ended: the upload goes back into the shared queue for a later
            // connection.
            Log.Stopped(upload.Transfer, "failed (connection closed)");
            // For a later one to pick up, on the connection opened in its place.
            waitingUploads.Enqueue(upload.Queued);
        }
        uploads.Clear();
    }

    public bool CancelUpload(IFileUpload source)
    {
        Upload? upload = uploads.Find(upload => upload.Source == source);
        // Once committing, an upload can't be cancelled and reports false.
        if (upload is null || upload.IsCommitting) return false;
        Stop(upload);
        Log.Ended(upload.Transfer, FileTransferPhase.Cancelled, "cancelled");
        Pump();
        return true;
    }

    // Whichever transfer the display named, upload or download.
    public bool Cancel(int transfer) =>
        CancelDownload(transfer) || CancelUploads(upload => upload.Transfer == transfer);

    // A group of uploads an import window sent, dropped together.
    public void CancelBatch(int batch) => CancelUploads(upload => upload.Queued.Batch == batch);

    private bool CancelUploads(Predicate<Upload> cancels)
    {
        var cancelled = uploads.FindAll(upload => cancels(upload) && upload.IsCancellable);
        foreach (Upload upload in cancelled)
        {
            Stop(upload);
            Log.Ended(upload.Transfer, FileTransferPhase.Cancelled, "cancelled by the person");
            upload.Source.Fail(SyncRootFailure.CancelledByPerson);
        }
        if (cancelled.Count == 0) return false;
        Pump();
        return true;
    }

    private void Stop(Upload upload)
    {
        uploads.Remove(upload);
        upload.IsGone = true;
        // A transfer already underway has to be told to stop on the other end too.
        if (upload.IsSending)
        {
            upload.IsSending = false;
            CancelOnDisplay(upload.Id);
        }
    }

    // Opens as many waiting uploads as fit - oldest first.
    private void StartUploads()
    {
        // At most two uploads are open at once. The rest stay in the shared queue in the order
        // they came.
        while (uploads.Count < UploadLimit && waitingUploads.TryDequeue(out QueuedUpload? queued))
        {
            IFileUpload source = queued.Source;
            Log.Started(queued.Transfer, new FileTransferProgress(FileTransferDirection.Upload,
                source.Name, source.Size, queued.Priority, clock.Now)
            { Batch = queued.Batch, IsCancellable = queued.IsCancellable });
            var upload = new Upload(queued);
            uploads.Add(upload);
            Begin(upload);
        }
    }

    // A file becomes a request, its bytes follow as content, and - once all arrived - it
    // commits under its name. A folder has no bytes: it's created whole.
    private void Begin(Upload upload)
    {
        IFileUpload source = upload.Source;
        if (source.IsFolder)
        {
            Committing(upload, id => Addressed(id, "folder", source.Parent) with { Name = upload.Name });
            return;
        }
        // An overwrite names the file replaced and the version it was last seen at, so
        // the client rejects the commit if the file has changed since we saw it.
        if (upload.Replaces is { } replaced && !versions.ContainsKey((source.Parent.Root, replaced)))
        {
            Ask(id => Addressed(id, "stat", source.Parent.Child(source.Name, replaced)), reply =>
            {
                if (upload.IsGone) return;
                // The same item still stands, so its version is remembered for the overwrite
                // check. Otherwise the overwrite falls back to an ordinary create.
                if (reply.Item is { Id: var id } item && id == replaced) Remember(source.Parent.Root, item);
                else upload.Replaces = null; // Gone since the plan was made - an ordinary create will find out too.
                // Running Begin again now finds the version, or no replacement, so the lookup
                // below can't miss.
                Begin(upload);
            }, upload.Transfer);
            return;
        }
        Ask(id => Addressed(id, "upload", source.Parent) with
        {
            Name = upload.Name,
            Size = source.Size,
            Modified = Nanoseconds(source.Modified),
            Replaces = upload.Replaces is null ? null
                : new FileReplaced(upload.Replaces.Value, versions[(source.Parent.Root, upload.Replaces.Value)]),
        }, reply =>
        {
            // An upload cancelled before its reply arrived is still open on the display when the
            // reply is "ok", so it is cancelled there by the reply's id.
            if (upload.IsGone) { if (reply.Outcome == "ok") CancelOnDisplay(reply.Id); return; }
            if (reply.Outcome != "ok") { Committed(upload, reply); return; }
            // From here on, the request's id also addresses this upload's content and its commit.
            upload.Id = reply.Id;
            upload.Sent = 0;
            upload.IsSending = true;
            // An empty file has no content to send, so it commits straight away. SendChunks would
            // never reach its commit.
            if (source.Size == 0) Commit(upload);
        }, upload.Transfer);
    }

    // Bytes go out only as far as the bucket allows (the remainder carries over to the
    // next pump), and a commit is only asked once all of a file's bytes have gone out.
    // Reports whether anything was left waiting - what decides whether to check back.
    private bool SendChunks(MonotonicInstant now)
    {
        var waiting = false;
        foreach (Upload upload in uploads.Where(upload => upload.IsSending).ToList())
        {
            while (upload.IsSending && upload.Sent < upload.Source.Size)
            {
                // Bytes already read into the buffer are sent again as they are, so neither the
                // budget nor the source is used twice for them.
                if (upload.Pending == 0)
                {
                    // A chunk is at most 256 KiB, or whatever is left of the file.
                    int chunk = (int)Math.Min(MaximumContent, upload.Source.Size - upload.Sent);
                    if (!Governor.TryTake(chunk, now, upload.Queued.Priority.IsPrioritized)) { waiting = true; break; }
                    // A short read ends the upload and cancels it on the display. The budget
                    // already taken is kept.
                    if (upload.Source.Read(upload.Sent, upload.Buffer.AsSpan(0, chunk)) != chunk)
                    {
                        CancelOnDisplay(upload.Id);
                        End(upload, SyncRootFailure.Failed, "unreadable");
                        break;
                    }
                    upload.Pending = chunk;
                }
                if (channels.SendContent(Handle, (uint)upload.Id, upload.Sent, upload.Buffer.AsSpan(0, upload.Pending))
                        != FilesSendResult.Sent)
                {
                    // Keeps the first refusal's time, so the wait is measured from when the lane
                    // first stopped taking bytes.
                    upload.UntakenSince ??= now;
                    // A refused chunk ends the whole pass. The lane is shared, so later uploads
                    // would be refused too.
                    return true;
                }
                upload.UntakenSince = null;
                upload.Sent += (ulong)upload.Pending;
                Tally.BytesOut += upload.Pending;
                Log.Moved(upload.Transfer, upload.Pending);
                upload.Pending = 0;
                if (upload.Sent == upload.Source.Size) Commit(upload);
            }
        }
        return waiting;
    }

    private void Commit(Upload upload)
    {
        // Sending stops before the commit is asked, so SendChunks and IsWaiting stop counting this
        // upload.
        upload.IsSending = false;
        Committing(upload, id => new(id, "commit", null, null, null, null, null, null, null, null, null, null,
            null, null, upload.Id));
    }

    private void Committing(Upload upload, Func<long, FilesRequest> request)
    {
        // While this is set, the upload can't be cancelled and its id stays taken.
        upload.IsCommitting = true;
        Ask(request, reply =>
        {
            upload.IsCommitting = false;
            Committed(upload, reply);
        });
    }

    // Whatever settles a file upload - named, renamed if a name turned out taken, or
    // failed.
    private void Committed(Upload upload, FilesReply reply)
    {
        if (upload.IsGone) return;
        if (reply.Outcome == "ok" && reply.Item is { } item)
        {
            Remember(upload.Source.Parent.Root, item);
            uploads.Remove(upload);
            upload.IsGone = true;
            // If the source won't take the result, the item is trashed again below.
            if (upload.Source.Complete(Entry(item), upload.Name)) { Log.Ended(upload.Transfer, FileTransferPhase.Done, "done"); Tally.Uploads++; }
            // Not wanted where it landed, it's trashed. A trash that doesn't land is left
            // behind.
            else Ask(id => Addressed(id, "trash", upload.Source.Parent.Child(item.Name, item.Id)),
                trashed =>
                {
                    if (trashed.Outcome == "ok")
                        Log.Ended(upload.Transfer, FileTransferPhase.Cancelled, "trashed");
                    else
                    {
                        Tally.Failures++;
                        Log.Ended(upload.Transfer, FileTransferPhase.Cancelled,
                            $"failed (trash {trashed.Outcome})");
                    }
                });
            return;
        }
        // A create names the folder already had; an overwrite says the file changed
        // since we saw it - either way, a different name.
        if (reply.Outcome is "conflict" or "exists" && upload.Taken.Count < ConflictNameAttempts)
        {
            upload.Taken.Add(upload.Name);
            upload.Name = ConflictNames.Next(upload.Source.Name, computerName, upload.Taken.Contains);
            // A replacement becomes an ordinary create under the new name.
            upload.Replaces = null;
            // A generated name that isn't a valid name ends the upload instead of sending it.
            if (FilesLimits.IsValidName(upload.Name)) { Begin(upload); return; }
            End(upload, SyncRootFailure.Refused, "no free name");
            return;
        }
        End(upload, Failure(reply.Outcome), reply.Outcome);
    }

    // Nothing more will be sent to put this file right.
    private void End(Upload upload, SyncRootFailure failure, string reason)
    {
        uploads.Remove(upload);
        upload.IsGone = true;
        upload.IsSending = false;
        Tally.Failures++;
        Log.Ended(upload.Transfer, FilesTransferLog.Failed(failure), $"failed ({reason})");
        upload.Source.Fail(failure);
    }

    // The id stays with this connection until the display answers, so the counter can't
    // reach it again first.
    private void CancelOnDisplay(long upload)
    {
        cancelledUploads.Add(upload);
        cancels.Enqueue(upload);
    }

    private bool IsUploadOpen(long id) =>
        cancelledUploads.Contains(id) || uploads.Any(upload => (upload.IsSending || upload.IsCommitting) && upload.Id == id);

    private sealed record Awaited(Action<FilesReply> Answer, int? Transfer, MonotonicInstant SentAt);

    // Outlives any one fetch: a download goes on accounting for bytes still in flight
    // however its fetches have come and gone.
    private sealed class FileDownload
    {
        public FileDownload((uint Root, ulong Item) key, int transfer, FileTransferPriority priority)
        {
            Key = key;
            Transfer = transfer;
            Priority = priority;
        }

        public (uint Root, ulong Item) Key { get; }
        public int Transfer { get; }
        public FileTransferPriority Priority { get; }
        public int Fetches { get; set; }
        public MonotonicInstant IdleSince { get; set; }
        public (FileTransferPhase End, string Outcome)? End { get; set; }
    }

    private sealed class Download
    {
        public Download(IFileFetch fetch, ulong start, ulong end, FileDownload file)
        {
            Fetch = fetch;
            End = end;
            File = file;
            Next = start;
        }

        public IFileFetch Fetch { get; }
        // Fixed at the fetch's own edge, not the file's.
        public ulong End { get; }
        public FileDownload File { get; }
        public ulong Next { get; set; }
        // Null until the file's version has been resolved; never changes once set, so a
        // fetch can't read a file whose size or contents changed underneath it.
        public string? Version { get; set; }
        public int ReadsOpen { get; set; }
        // True once it was dropped, failed or finished, so a read that was already in
        // flight knows its bytes have nowhere to go.
        public bool IsGone { get; set; }
    }

    // What one `read` asked for, for its reply to be matched back up to.
    private sealed class Read
    {
        public Read(Download download, ulong start, ulong end)
        {
            Download = download;
            Start = start;
            End = end;
            Next = start;
        }

        public Download Download { get; }
        public ulong Start { get; }
        public ulong End { get; }
        public ulong Next { get; set; }
    }

    // [Buffer] exists only to pass bytes through, allocated on first use.
    private sealed class Upload
    {
        private byte[]? buffer;

        public Upload(QueuedUpload queued)
        {
            // Each upload starts under its offered name and replacement target. Clashes change
            // these later on this object only.
            Queued = queued;
            Name = queued.Source.Name;
            Replaces = queued.Source.Replaces;
            Taken = [];
        }

        public QueuedUpload Queued { get; }
        public IFileUpload Source => Queued.Source;
        public int Transfer => Queued.Transfer;

        // Starts as the name it was offered under and is renamed only when the folder
        // already holds it.
        public string Name { get; set; }
        // Set only for an overwrite, which the client checks against the version it
        // still has before committing.
        public ulong? Replaces { get; set; }
        // Names the folder has already refused, so a conflict name never repeats one.
        public HashSet<string> Taken { get; }
        public long Id { get; set; }
        public ulong Sent { get; set; }
        /// <summary>
        /// Buffer is at most 256 KiB, and smaller for a smaller file, so one buffer always holds a
        /// whole chunk.
        /// </summary>
        public byte[] Buffer => buffer ??= new byte[(int)Math.Min(MaximumContent, Source.Size)];
        public int Pending { get; set; }
        // Only while bytes are actually queued and the lane won't take them.
        public MonotonicInstant? UntakenSince { get; set; }
        public bool IsSending { get; set; }
        public bool IsCommitting { get; set; }
        public bool IsGone { get; set; }

        // Committing can't be taken back - the client has the whole file and may already
        // be renaming it into the folder - everything before that can.
        public bool IsCancellable => !IsCommitting && Queued.IsCancellable;
    }
}
