using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Files;

/// <summary>The location of one Display in the user's own storage, held for as long as that Display is known.</summary>
/// <remarks>
/// The folder itself survives the Display's disconnection; only the link between it and this process is created and
/// torn down. Disposing this does not remove the folder or anything in it, because that is the point of the feature.
/// </remarks>
internal sealed unsafe partial class SyncRoot : IDisposable
{
    /// <summary>The record this location reports to.</summary>
    private readonly ILog log;

    /// <summary>The fetches in progress, because a cancellation arrives without being asked which item it concerns.</summary>
    private readonly List<Fetch> fetches = [];

    /// <summary>What each root folder under this location holds, so it keeps its name when the Display goes away.</summary>
    private readonly Dictionary<uint, string> rootFolders = [];

    /// <summary>The callbacks of this location, which never change and so may be shared by every connection.</summary>
    private static readonly CfCallbackRegistration* Callbacks = Table();

    public SyncRoot(InstallationId display, string path, ILog log, SkippedUploads skipped)
    {
        Display = display;
        Path = path;
        this.log = log;
        volumePath = VolumeRelative(path);
        uploads = new UploadWatch(this, log, skipped);
        ReadRootFolders();
    }

    /// <summary>The Display this is the location of.</summary>
    public InstallationId Display { get; }

    /// <summary>The folder holding it.</summary>
    public string Path { get; }

    /// <summary>
    /// The receiver of what reads and changes the local items asks, or null when those should be refused.
    /// </summary>
    /// <remarks>Placeholders may be arranged ahead of that, because the connection can be made before the listener is asked.</remarks>
    public IFileSyncRootListener? Listener { get; private set; }

    /// <summary>The volume-relative prefix of every item in this location.</summary>
    private readonly string volumePath;

    /// <summary>Upload detection for this location.</summary>
    private readonly UploadWatch uploads;

    /// <summary>The registry reference that keeps this object reachable for as long as the connection lasts.</summary>
    private GCHandle self;

    /// <summary>The connection, which no in-progress operation outlives.</summary>
    private long connectionKey;

    /// <summary>Whether the connection has been made.</summary>
    private bool isConnected;

    /// <summary>
    /// Makes the connection if it has not been made and starts answering to the listener.
    /// </summary>
    /// <remarks>
    /// Placeholders may be arranged before the listener exists, because that is when the Display's catalogue arrives
    /// and the connection need hold nothing by then.
    /// </remarks>
    public bool Connect(IFileSyncRootListener? listener)
    {
        Listener = listener;

        // A second call only replaces the listener. The connection and its handle stay as they
        // are.
        if (!isConnected)
        {
            // The handle is what the service hands back as the context of every callback, so it
            // must exist before the connection does. On a refused connection it is freed at once,
            // or this object could never be collected.
            self = GCHandle.Alloc(this);

            // Process information is what IsOwn reads, and the full path is what Names splits, so
            // neither flag can be dropped without breaking them.
            int result = CloudFilesNative.CfConnectSyncRoot(
                Path, Callbacks, GCHandle.ToIntPtr(self),
                (uint)(CfConnectFlags.RequireProcessInfo | CfConnectFlags.RequireFullFilePath),
                out connectionKey);

            if (result < 0)
            {
                self.Free();
                log.Write(LogLevel.Warning, "files", $"Cloud Files refused to connect the location of {Display}: 0x{result:X8}");
                return false;
            }
            else
            {
                isConnected = true;
            }
        }

        // Watching for uploads waits for a listener, because nobody could act on what it finds
        // before then.
        if (listener is not null)
        {
            uploads.Start();
        }

        return true;
    }

    /// <summary>Notices an upload that ended before the facility's exclusion was in place.</summary>
    public void LookAgain() => uploads.LookAgain();

    /// <summary>The size of what copied files hold under the given folder, by counting what is not behind the facility.</summary>
    public ulong? LocalSize(FileLocation folder)
    {
        string? path = LocalPath(folder.Root, folder.Path);

        if (path is null || !Directory.Exists(path))
        {
            // A missing folder measures zero, while one that cannot be read measures null, so the
            // two stay apart.
            return 0;
        }

        try
        {
            // Only folders whose listing was read into are counted. Files are summed into a ulong.
            return LocalFolders(path)
                .SelectMany(below => new DirectoryInfo(below).EnumerateFiles())
                .Aggregate(0UL, (sum, file) => sum + (ulong)file.Length);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Debug, "files", $"A folder copied to {Display} could not be measured: {exception.GetType().Name}");
            return null;
        }
    }

    /// <summary>Removes the connection, which may be done only once and only after nothing is in progress.</summary>
    public void Dispose()
    {
        // Upload detection stops first, so it no longer uses a connection that is about to end.
        uploads.Dispose();

        if (isConnected)
        {
            // Disconnected before the handle is freed, so no callback can arrive holding a freed
            // context.
            CloudFilesNative.CfDisconnectSyncRoot(connectionKey);
            isConnected = false;
            self.Free();
        }
    }

    /// <summary>The components of an item's location below the volume, which is where the facility reports them.</summary>
    public string[] NamesOf(string localPath) => Relative(VolumeRelative(localPath));

    /// <summary>The components below the volume of the given volume-relative path.</summary>
    public string[] Relative(string volumeRelativePath)
        => !volumeRelativePath.StartsWith(volumePath, StringComparison.OrdinalIgnoreCase)
            ? []
            : volumeRelativePath[volumePath.Length..].Split('\\', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>The location the given root folder and components below it name, or null when there is no such root folder.</summary>
    public string? LocalPath(uint root, IReadOnlyList<string> path)
    {
        string? folder = RootFolder(root);
        return folder is null ? null : System.IO.Path.Combine([Path, folder, .. path]);
    }

    /// <summary>What the given location names within the operation reported with it.</summary>
    /// <returns>Null when it names nothing this location holds.</returns>
    /// <remarks>Root folders have no location of their own and are placeholders of the facility, so their arrangement is recognised.</remarks>
    public FileLocation? Locate(string[] names, LocalState state)
    {
        if (names.Length == 0 || RootOf(names[0]) is not { } root)
        {
            return null;
        }

        // A single name is a root folder, recognised by name alone. Anything deeper must be a
        // placeholder of that same root, or it is not one of the Display's items.
        return names.Length is 1
            ? FileLocation.RootFolder(root)
            : state.IsPlaceholder && state.Root == root
            ? new(root, names[1..], state.Item)
            : null;
    }

    /// <summary>The given path without its volume, which is how the facility names items.</summary>
    private static string VolumeRelative(string path)
        => path[(System.IO.Path.GetPathRoot(path) ?? "").TrimEnd('\\').Length..];

    /// <summary>Reports what being asked what holds in the given location requires of this program.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void OnFetchPlaceholders(CfCallbackInfo* info, byte* parameters)
        => Dispatch(info, (uint)CfCallback.FetchPlaceholders,
            (root, keys) => root.FetchPlaceholders(*info, keys),
            (root, keys) => root.TransferPlaceholders(keys, 0, [], unchecked((int)0xC000CF12)));

    /// <summary>Reports what being asked what an item holds requires of this program.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void OnFetchData(CfCallbackInfo* info, byte* parameters)
    {
        // The requested offset and length are read from fixed positions in the callback's
        // parameters. They are signed there and used as unsigned from here on.
        ulong offset = (ulong)*(long*)(parameters + 16), length = (ulong)*(long*)(parameters + 24);
        Dispatch(info, (uint)CfCallback.FetchData,
            (root, keys) => root.FetchData(*info, keys, offset, length),
            (root, keys) => root.TransferData(keys, offset, length, [], unchecked((int)0xC000CF12)));
    }

    /// <summary>Reports that being asked no longer interests the program.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void OnCancelFetchData(CfCallbackInfo* info, byte* parameters)
        => Dispatch(info, (uint)CfCallback.CancelFetchData, (root, keys) => root.CancelFetchData(*info), null);

    /// <summary>Reports that a local item is about to be removed, which the program either expected or refuses.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void OnNotifyDelete(CfCallbackInfo* info, byte* parameters)
        => Dispatch(info, (uint)CfCallback.NotifyDelete,
            (root, keys) => root.NotifyDelete(*info, keys),
            (root, keys) => root.Acknowledge(keys, (uint)CfOperation.AckDelete, unchecked((int)0xC000CF12)));

    /// <summary>Reports that a local item is about to be moved within the location or renamed.</summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void OnNotifyRename(CfCallbackInfo* info, byte* parameters)
        => Dispatch(info, (uint)CfCallback.NotifyRename,
            (root, keys) => root.NotifyRename(*info, keys, *(uint*)(parameters + 8), Marshal.PtrToStringUni(*(nint*)(parameters + 16))!),
            (root, keys) => root.Acknowledge(keys, (uint)CfOperation.AckRename, unchecked((int)0xC000CF12)));

    /// <summary>Finds the location of which the callback concerns and conveys what it was asked, refusing when that cannot be done.</summary>
    private static void Dispatch(CfCallbackInfo* info, uint callback,
                                 Action<SyncRoot, Keys> handle, Action<SyncRoot, Keys>? fail)
    {
        // A context that no longer resolves to a location gets no answer at all, since there is
        // nothing to answer through.
        if (GCHandle.FromIntPtr(info->CallbackContext).Target is not SyncRoot root)
        {
            return;
        }

        // The arrival time is taken here, so the delay Report records includes the handler's own
        // work.
        Keys keys = new(info->ConnectionKey, info->TransferKey, info->RequestKey, callback, Stopwatch.GetTimestamp());

        try
        {
            handle(root, keys);
        }
        catch (Exception exception)
        {
            root.log.Write(LogLevel.Error, "files", $"A Cloud Files callback failed: {exception.GetType().Name} 0x{exception.HResult:X8}");

            // A callback cannot be left unanswered: whatever was asked of the service waits for every second of it.
            fail?.Invoke(root, keys);
        }
    }

    /// <summary>Whether the operation was started by this process itself.</summary>
    private static bool IsOwn(in CfCallbackInfo info)
        => info.ProcessInfo != 0 && (int)*(uint*)(info.ProcessInfo + 4) == Environment.ProcessId;

    /// <summary>The path of the item an operation concerns, below the user's volume.</summary>
    private string[] Names(in CfCallbackInfo info)
        => Relative(Marshal.PtrToStringUni(info.NormalizedPath) ?? "");

    /// <summary>The local state of an operation's item, from its arrangement together with the arrangement on the service.</summary>
    private LocalState IdentityOf(in CfCallbackInfo info)
        => Placeholders.Read(new ReadOnlySpan<byte>((void*)info.FileIdentity, (int)info.FileIdentityLength)) is (uint root, ulong item)
            ? new(true, true, false, root, item)
            : default;

    /// <summary>The status with which a stopped operation is reported.</summary>
    private static int Status(SyncRootFailure failure) => failure switch
    {
        SyncRootFailure.NotFound => unchecked((int)0xC000CF11),
        SyncRootFailure.Denied or SyncRootFailure.Offline => unchecked((int)0xC000CF12),
        SyncRootFailure.Cancelled => unchecked((int)0xC000CF1B),
        _ => unchecked((int)0xC000CF18),
    };

    /// <summary>The arrangement of a folder, asked the moment something reads into it.</summary>
    private void FetchPlaceholders(in CfCallbackInfo info, Keys keys)
    {
        string[] names = Names(info);

        // No names means the location itself, whose contents are the root folders made by
        // ShowRoots, so it is answered empty and successful.
        if (names.Length == 0)
        {
            TransferPlaceholders(keys, 0, [], 0);
        }
        else if (Listener is { } listener && Locate(names, IdentityOf(info)) is { } folder)
        {
            listener.List(Display, new Listing(this, keys, folder));
        }
        else
        {
            TransferPlaceholders(keys, 0, [], unchecked((int)0xC000CF11));
        }
    }

    /// <summary>The content of an item, asked the moment something reads from it.</summary>
    private void FetchData(in CfCallbackInfo info, Keys keys, ulong offset, ulong length)
    {
        // A single name is a root folder, which has no content to fetch, so it is refused with the
        // others.
        if (Listener is not { } listener || Names(info) is not { Length: > 1 } ||
            Locate(Names(info), IdentityOf(info)) is not { } file)
        {
            TransferData(keys, offset, length, [], unchecked((int)0xC000CF11));
        }
        else
        {
            Fetch fetch = new(this, keys, file, offset, length, (ulong)info.FileSize);

            // Recorded before the listener hears of it, so a cancellation that arrives while the
            // listener runs can still find it.
            lock (fetches)
            {
                fetches.Add(fetch);
            }

            listener.Fetch(Display, fetch);
        }
    }

    /// <summary>The withdrawal of an earlier request for an item's content.</summary>
    private void CancelFetchData(in CfCallbackInfo info)
    {
        List<Fetch> cancelled;

        lock (fetches)
        {
            long transfer = info.TransferKey;
            cancelled = [.. fetches.Where(fetch => fetch.Transfer == transfer)];
            fetches.RemoveAll(cancelled.Contains);   // Running the events while holding this would wedge against Finished.
        }

        // Done outside the lock, because a listener that finishes the fetch would take the same
        // lock in Finished.
        cancelled.ForEach(fetch => Listener?.CancelFetch(Display, fetch));
    }

    /// <summary>Asked whether a local item may be removed.</summary>
    private void NotifyDelete(in CfCallbackInfo info, Keys keys)
    {
        string[] names = Names(info);

        // This process's own removals, and items that are not the Display's, are allowed without
        // asking the Display.
        if (IsOwn(info) || Locate(names, IdentityOf(info)) is not { } item)
        {
            Acknowledge(keys, (uint)CfOperation.AckDelete, 0);
        }
        else
        {
            Removed(keys, (uint)CfOperation.AckDelete, names, item);
        }
    }

    /// <summary>Withholds a deletion until the Display has let it happen, because refusing it has no meaning then.</summary>
    private void Removed(Keys keys, uint acknowledgement, string[] names, FileLocation item)
    {
        // Root folders are never removed through the Display. The status differs by whether
        // anything is listening at all.
        if (Listener is not { } listener || names.Length == 1)
        {
            Acknowledge(keys, acknowledgement, Listener is null ? unchecked((int)0xC000CF11) : unchecked((int)0xC000CF18));
        }
        else
        {
            listener.Change(Display, new Change(this, keys, acknowledgement, item, null, null));
        }
    }

    /// <summary>Asked whether a local item may be moved to a new location.</summary>
    private void NotifyRename(in CfCallbackInfo info, Keys keys, uint flags, string target)
    {
        string[] names = Names(info);

        if (IsOwn(info) || Locate(names, IdentityOf(info)) is not { } item)
        {
            Acknowledge(keys, (uint)CfOperation.AckRename, 0);
            return;
        }

        // A move out of the location ends the item here, so the Display is asked to remove it.
        if ((flags & (uint)CfCallbackRenameFlags.TargetInScope) is 0)
        {
            Removed(keys, (uint)CfOperation.AckRename, names, item);
            return;
        }

        string[] below = Relative(target);
        // The new parent is resolved like any other location. A target directly in the location
        // has no parent and so cannot be moved there. A root folder is known by name, and anything
        // deeper by the placeholder found on disk.
        string[] parent = below.Length > 1 ? below[..^1] : [];
        FileLocation? newParent = parent.Length switch
        {
            0 => null,
            1 => Locate(parent, default),
            _ => Locate(parent, Placeholders.State(System.IO.Path.Combine([Path, .. parent]))),
        };

        if (Listener is not { } listener)
        {
            Acknowledge(keys, (uint)CfOperation.AckRename, unchecked((int)0xC000CF11));
        }
        else if (names.Length == 1 || newParent is null)
        {
            // Root folders are not moved, and neither is anything whose new parent is not the
            // Display's.
            Acknowledge(keys, (uint)CfOperation.AckRename, unchecked((int)0xC000CF18));
        }
        else
        {
            listener.Change(Display, new Change(this, keys, (uint)CfOperation.AckRename, item, newParent, below[^1]));
        }
    }

    /// <summary>Gives the service the arrangement of a folder, or the reason it cannot be given.</summary>
    private void TransferPlaceholders(Keys keys, uint root, IReadOnlyList<FileEntry> entries, int status)
    {
        // Only a successful listing is marked as fully populated. A failed one carries no flag, so
        // the folder can be asked for again.
        CfOperationParameters parameters = new()
        {
            ParamSize = 40,
            Flags = status is 0 ? (uint)CfTransferFlags.DisableOnDemandPopulation : 0,
            CompletionStatus = status,
            PlaceholderTotalCount = entries.Count,
        };

        // An empty listing needs no placeholder array.
        if (entries.Count is 0)
        {
            Execute(keys, (uint)CfOperation.TransferPlaceholders, ref parameters);
        }
        else
        {
            // The block keeps the allocation for as long as the service reads it, because it copies during the call.
            Placeholders.WithCreateInfos(root, entries, (infos, count) =>
            {
                parameters.PlaceholderArray = infos;
                parameters.PlaceholderCount = (uint)count;
                Execute(keys, (uint)CfOperation.TransferPlaceholders, ref parameters);
            });
        }
    }

    /// <summary>Gives the service from one position of an item's content, which it requested.</summary>
    private bool TransferData(Keys keys, ulong offset, ulong length, ReadOnlySpan<byte> bytes, int status)
    {
        // The pointer is valid only within this block, and the service reads the bytes during
        // CfExecute, which runs inside it.
        fixed (byte* data = bytes)
        {
            CfOperationParameters parameters = new()
            {
                ParamSize = 40,
                CompletionStatus = status,
                Buffer = (nint)data,
                Offset = (long)offset,
                Length = (long)length,
            };

            CfOperationInfo operation = Operation(keys, (uint)CfOperation.TransferData);
            // Success is returned so that Write can stop at the first range the service refuses.
            return CloudFilesNative.CfExecute(in operation, ref parameters) >= 0;
        }
    }

    /// <summary>Withholds or permits a change that required permission only.</summary>
    private void Acknowledge(Keys keys, uint operation, int status)
    {
        CfOperationParameters parameters = new() { ParamSize = 16, CompletionStatus = status };
        Execute(keys, operation, ref parameters);
    }

    /// <summary>Gives the service an answer and records a failure rather than letting it pass unseen.</summary>
    private void Execute(Keys keys, uint operation, ref CfOperationParameters parameters)
        => Report(log, Display, keys, operation, parameters.CompletionStatus,
            CloudFilesNative.CfExecute(Operation(keys, operation), ref parameters));

    /// <summary>Describes, in the record, the answer that was given and whether the service refused it.</summary>
    internal static void Report(ILog log, InstallationId display, Keys keys, uint operation, int status, int result)
    {
        long milliseconds = (long)Stopwatch.GetElapsedTime(keys.Arrived).TotalMilliseconds;
        string answer = $"{OperationName(operation)} to {CallbackName(keys.Callback)} {keys.Request} for {display} after {milliseconds} ms";

        if (result < 0)
        {
            // The callback waits for the service for a minute, after which nothing is read and the copy is not complete.
            log.Write(LogLevel.Warning, "files", $"Cloud Files refused answer {answer}: 0x{result:X8}");
        }
        else if (milliseconds > 2000)
        {
            log.Write(LogLevel.Debug, "files", $"Cloud Files answer {answer}: 0x{status:X8}");
        }
    }

    /// <summary>The name of an operation for the record, so an answer can be told apart from the others.</summary>
    private static string OperationName(uint operation) => operation switch
    {
        (uint)CfOperation.TransferData => "transfer data",
        (uint)CfOperation.TransferPlaceholders => "transfer placeholders",
        (uint)CfOperation.AckDelete => "ack delete",
        (uint)CfOperation.AckRename => "ack rename",
        _ => operation.ToString(),
    };

    /// <summary>The name of a callback for the record, so an answer can be told apart from the others.</summary>
    private static string CallbackName(uint callback) => callback switch
    {
        (uint)CfCallback.FetchData => "fetch data",
        (uint)CfCallback.CancelFetchData => "cancel fetch data",
        (uint)CfCallback.FetchPlaceholders => "fetch placeholders",
        (uint)CfCallback.NotifyDelete => "notify delete",
        (uint)CfCallback.NotifyRename => "notify rename",
        _ => callback.ToString(),
    };

    /// <summary>An operation for answering a request, which must carry the identifiers of that request.</summary>
    private static CfOperationInfo Operation(Keys keys, uint type) => new()
    {
        StructSize = (uint)sizeof(CfOperationInfo),
        Type = type,
        ConnectionKey = keys.Connection,
        TransferKey = keys.Transfer,
        RequestKey = keys.Request,
    };

    /// <summary>Stops remembering a fetch once it has been answered, so a later cancellation of its name finds nothing.</summary>
    private void Finished(Fetch fetch)
    {
        lock (fetches)
        {
            fetches.Remove(fetch);
        }
    }

    /// <summary>The root folder, if any, holding roots of the Display under the given name.</summary>
    public uint? RootOf(string folder)
    {
        lock (rootFolders)
        {
            // FirstOrDefault on a dictionary yields a pair with a null Value when nothing matches,
            // and that is what tells no match apart from key 0.
            return rootFolders.FirstOrDefault(entry => string.Equals(entry.Value, folder, StringComparison.OrdinalIgnoreCase)) is { Value: not null } entry
                ? entry.Key
                : null;
        }
    }

    /// <summary>Shows a root of each given kind, never hiding one of that kind, and remembers the folder each is shown in.</summary>
    public void ShowRoots(IReadOnlyList<FileRootFolder> roots)
    {
        lock (rootFolders)
        {
            // Copied to a list first, because the loop removes from the dictionary it would
            // otherwise be enumerating.
            foreach (var (id, name) in rootFolders
                .Where(entry => roots.All(root => root.Id != entry.Key))
                .ToList())
            {
                // A root that is no longer offered loses its folder only if nothing in it was
                // used, but its name is forgotten either way.
                DeleteUntouched(System.IO.Path.Combine(Path, name));
                rootFolders.Remove(id);
            }

            foreach (FileRootFolder root in roots.Where(root => !rootFolders.ContainsKey(root.Id)))
            {
                // The name must be free both among the remembered roots and on disk, so a root
                // never lands on a leftover folder or file.
                string name = WindowsNames.Free(root.Name, taken =>
                    rootFolders.ContainsValue(taken) || Exists(System.IO.Path.Combine(Path, taken)));
                DateTimeOffset when = DateTimeOffset.UtcNow;

                // A root folder is the only placeholder with item 0 and a nonzero root, which is
                // how ReadRootFolders recognises it again after a restart.
                CreatePlaceholders(Path, root.Id,
                    [new FileEntry(0, name, true, 0, when, when, false, root.IsReadOnly)]);

                rootFolders[root.Id] = name;
            }
        }
    }

    /// <summary>The folder holding the given, if it is there and of the Display.</summary>
    public FileLocation? ShownFolder(uint root, IReadOnlyList<string> path)
    {
        string? local = LocalPath(root, path);

        if (local is null || !Directory.Exists(local))
        {
            return null;
        }

        LocalState state = Placeholders.State(local);
        // A root folder is given item 0 whatever its placeholder holds, matching what ShowRoots
        // created. A partially listed folder is not reported.
        return state.IsPlaceholder && !state.IsPartial ? new(root, path, path.Count is 0 ? 0 : state.Item) : null;
    }

    /// <summary>The folders under each root folder the Display holds, among which a detected change may be.</summary>
    public IReadOnlyList<FileLocation> ShownFolders()
    {
        Dictionary<uint, string> roots;

        lock (rootFolders)
        {
            roots = new(rootFolders);
        }

        List<FileLocation> folders = [];

        foreach (var (root, name) in roots)
        {
            string above = System.IO.Path.Combine(Path, name);

            if (Directory.Exists(above))
            {
                foreach (string folder in LocalFolders(above))
                {
                    // The root folder itself comes back as "." and so ends up as an empty path.
                    List<string> path = [.. System.IO.Path.GetRelativePath(above, folder).Split('\\', StringSplitOptions.RemoveEmptyEntries)
                        .Where(name => name != ".")];

                    if (ShownFolder(root, path) is { } shown)
                    {
                        folders.Add(shown);
                    }
                }
            }
        }

        return folders;
    }

    /// <summary>The arrangement of a folder, brought into agreement with what the Display holds now.</summary>
    public void Refresh(FileLocation folder, IReadOnlyList<FileEntry> entries)
    {
        string? path = LocalPath(folder.Root, folder.Path);

        if (path is null || !Directory.Exists(path))
        {
            return;
        }

        // ToDictionary would throw on two names differing only in case. Shown has already removed
        // such duplicates with the same comparison.
        Dictionary<string, FileEntry> remaining = Shown(entries)
            .ToDictionary(entry => entry.Name, StringComparer.OrdinalIgnoreCase);
        List<FileEntry> stale = [];

        // Snapshotted first, because the loop deletes entries from the folder it lists.
        foreach (string local in Directory.EnumerateFileSystemEntries(path).ToList())
        {
            string name = System.IO.Path.GetFileName(local);
            LocalState state = Placeholders.State(local);

            // Removing each matched name leaves in remaining only the entries that have nothing
            // local yet.
            if (!remaining.Remove(name, out FileEntry? entry))
            {
                DeleteUntouched(local);
            }
            else if (state.IsPlaceholder && state.IsInSync && state.Item != entry.Id && DeleteUntouched(local))
            {
                // Recreated with the right identity when nothing there had been used, so the next look can match it.
                stale.Add(entry);
            }
            else if (state.IsPlaceholder && state.IsInSync && state.Item == entry.Id && Differs(local, entry))
            {
                // Carried under the new name and, where it changed, the content it now holds.
                Placeholders.Update(local, entry, folder.Root);
            }
        }

        // Both stale entries whose placeholder was removed and new ones are created in one call.
        // Stale entries whose deletion failed are kept out.
        CreatePlaceholders(path, folder.Root, [.. stale, .. remaining.Values]);
    }

    /// <summary>Creates placeholders in a folder and notes, when there are any, that the service refused them.</summary>
    private void CreatePlaceholders(string directory, uint root, IReadOnlyList<FileEntry> entries)
    {
        int result = Placeholders.Create(directory, root, entries);

        if (result < 0)
        {
            log.Write(LogLevel.Warning, "files", $"Cloud Files could not create {entries.Count} items in a folder of {Display}: 0x{result:X8}");
        }
    }

    /// <summary>Removes what is still only an arrangement, or there where none of it holds anything that was copied.</summary>
    public bool DeleteUntouched(string path)
    {
        if (Directory.Exists(path))
        {
            LocalState state = Placeholders.State(path);
            // A partial folder is not looked into, and its children are treated as none. Otherwise
            // every untouched child is removed, even when the folder itself stays, and the folder
            // goes only if no child survived and it is a placeholder.
            return (state.IsPartial ? 0 : Directory.EnumerateFileSystemEntries(path).ToList().Count(child => !DeleteUntouched(child))) is 0
                && state.IsPlaceholder
                && TryDelete(() => Directory.Delete(path));
        }

        LocalState item = Placeholders.State(path);
        // A file goes only while it is an in-sync placeholder, so nothing changed locally is ever
        // lost.
        return item.IsPlaceholder && item.IsInSync && TryDelete(() => File.Delete(path));
    }

    /// <summary>Removes the arrangement from each folder of the location, keeping the freshened content.</summary>
    public void RemoveContents()
    {
        foreach (string path in Directory.Exists(Path) ? Directory.EnumerateFileSystemEntries(Path).ToList() : [])
        {
            Keep(path);
        }
    }

    /// <summary>The given entries Windows can hold one of between them, never two of one name.</summary>
    /// <remarks>An item it cannot hold has no name on the user's machine, so being left out is the best that can be done.</remarks>
    private List<FileEntry> Shown(IReadOnlyList<FileEntry> entries)
    {
        HashSet<string> seen = new(StringComparer.OrdinalIgnoreCase);

        // An invalid name is set aside here and the item is left where it is, rather than removed from the Display
        // because Windows will not hold it: it still ranks among the items there, and on being asked to remove
        // something of its size or to keep to one below it the Display would find none such and do nothing.
        List<FileEntry> shown = entries.Where(entry => WindowsNames.IsValid(entry.Name) && seen.Add(entry.Name))
                                       .Select(entry => entry.Name.StartsWith('.') ? entry with { IsHidden = true } : entry)
                                       .ToList();

        if (shown.Count < entries.Count)
        {
            // The count covers both invalid names and later duplicates of a name already taken.
            log.Write(LogLevel.Debug, "files", $"A folder of {Display} has {entries.Count - shown.Count} names Windows cannot hold; they are left out");
        }

        return shown;
    }

    /// <summary>Removes the placeholder of the given item while keeping any freshened content it has.</summary>
    private void Keep(string path)
    {
        if (Directory.Exists(path))
        {
            LocalState state = Placeholders.State(path);
            // A partial folder is removed whole, without reverting anything inside it first.
            bool partial = state.IsPartial;

            if (!partial)
            {
                Directory.EnumerateFileSystemEntries(path).ToList().ForEach(Keep);
            }

            // An emptied folder is removed, because nothing kept inside it makes it anything of its own.
            if (partial || !Directory.EnumerateFileSystemEntries(path).Any())
            {
                TryDelete(() => Directory.Delete(path));
                return;
            }
        }
        else
        {
            LocalState state = Placeholders.State(path);

            if (state.IsPlaceholder && state.IsInSync)
            {
                TryDelete(() => File.Delete(path));   // Nothing read from it, so nothing in it is lost.
                return;
            }
        }

        // What is left is an arrangement, or a file that was read from rather than the arrangement.
        LocalState remains = Placeholders.State(path);

        // Reverting leaves the item as a plain file or folder with the content it has.
        if (remains.IsPlaceholder)
        {
            Placeholders.Revert(path);
        }
    }

    /// <summary>The folder and every folder below it whose arrangement has been read into.</summary>
    internal static IEnumerable<string> LocalFolders(string folder)
    {
        // A partial folder is skipped along with everything below it, so measuring and refreshing
        // never descend into listings that were not taken.
        if (!Placeholders.State(folder).IsPartial)
        {
            yield return folder;

            foreach (string below in Directory.EnumerateDirectories(folder).SelectMany(LocalFolders))
            {
                yield return below;
            }
        }
    }

    /// <summary>Reads the folders the Display's network holds under the location, so their names survive it ending.</summary>
    private void ReadRootFolders()
    {
        foreach (string kept in Directory.Exists(Path) ? Directory.EnumerateDirectories(Path) : [])
        {
            LocalState state = Placeholders.State(kept);

            // Only placeholders shaped like ShowRoots' root folders are remembered, with item 0
            // and a nonzero root. Plain folders left there are ignored.
            if (state.IsPlaceholder && state.Item is 0 && state.Root is not 0)
            {
                rootFolders[state.Root] = System.IO.Path.GetFileName(kept);
            }
        }
    }

    /// <summary>The folder, if any, holding roots of the given kind of the Display.</summary>
    private string? RootFolder(uint root)
    {
        lock (rootFolders)
        {
            return rootFolders.GetValueOrDefault(root);
        }
    }

    /// <summary>Whether the local copy of an item differs from what the Display now holds for it.</summary>
    private static bool Differs(string path, FileEntry entry)
    {
        if (entry.IsFolder)
        {
            return false;
        }

        FileInfo local = new(path);
        // Size and last write time alone decide whether the content changed, and a folder never
        // counts as changed.
        return local.Length != (long)entry.Size || local.LastWriteTimeUtc != entry.Modified.UtcDateTime;
    }

    /// <summary>Whether anything, folder or file, is already there under the given path.</summary>
    private static bool Exists(string path) => Directory.Exists(path) || File.Exists(path);


    /// <summary>Runs an operation that is only worth recording when it cannot be done.</summary>
    private bool TryDelete(Action delete)
    {
        try
        {
            delete();
            return true;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Debug, "files", $"An item in the location of {Display} could not be removed: {exception.GetType().Name}");
            return false;
        }
    }

    /// <summary>The means by which one answer reaches the service, so an answer belongs to exactly its request.</summary>
    internal readonly record struct Keys(long Connection, long Transfer, long Request, uint Callback, long Arrived);

    /// <summary>A request for one folder's arrangement.</summary>
    private sealed class Listing(SyncRoot owner, Keys keys, FileLocation folder) : IFolderListing
    {
        public FileLocation Folder => folder;

        public void Complete(IReadOnlyList<FileEntry> entries)
            => owner.TransferPlaceholders(keys, folder.Root, owner.Shown(entries), 0);

        public void Fail(SyncRootFailure failure)
            => owner.TransferPlaceholders(keys, folder.Root, [], Status(failure));
    }

    /// <summary>A request to let something be moved or renamed within the location, or for a local deletion to be permitted.</summary>
    private sealed class Change(SyncRoot owner, Keys keys, uint acknowledgement, FileLocation item, FileLocation? newParent, string? newName)
        : IItemChange
    {
        public FileLocation Item => item;

        public FileLocation? NewParent => newParent;

        public string? NewName => newName;

        public void Complete() => owner.Acknowledge(keys, acknowledgement, 0);

        public void Fail(SyncRootFailure failure)
        {
            // What gets refused rather than what the Display said, because it says why.
            owner.log.Write(LogLevel.Debug, "files", $"A change in the location of {owner.Display} was refused: {failure}");
            owner.Acknowledge(keys, acknowledgement, Status(failure));
        }
    }

    /// <summary>A fetch the service is waiting on, delivered to the Display piece by piece as it is read.</summary>
    /// <remarks>The service is answered in the cluster-sized positions an item is protected in, while the Display reads
    /// in pages of another size; <see cref="Write"/> accumulates to one size and answers to the other.</remarks>
    private sealed class Fetch(SyncRoot owner, Keys keys, FileLocation file, ulong offset, ulong length, ulong fileSize)
        : IFileFetch
    {
        /// <summary>The unit in which the facility protects an item, and so the only size a position may be answered in.</summary>
        private const int Page = 4096;

        /// <summary>The incomplete unit held between pages.</summary>
        private byte[] pending = [];

        /// <summary>Where the held unit begins.</summary>
        private ulong pendingOffset;

        public long Transfer => keys.Transfer;

        public FileLocation File => file;

        public ulong Offset => offset;

        public ulong Length => length;

        public ulong FileSize => fileSize;

        public bool Write(ulong at, ReadOnlySpan<byte> bytes)
        {
            if (pending.Length is not 0)
            {
                // A write that does not continue the held bytes exactly is refused and nothing is
                // sent, so the answered ranges never overlap or leave gaps.
                if (pendingOffset + (ulong)pending.Length != at)
                {
                    return false;
                }

                byte[] joined = [.. pending, .. bytes];
                // Cleared before the joined bytes are written again, so the recursive call sees
                // nothing held and cannot join them twice.
                pending = [];
                return Write(pendingOffset, joined);
            }

            // Only whole pages are answered until the end of the item. With fileSize 10000, a
            // write of 6000 bytes at 0 answers 4096 and holds 1904 from 4096. A later write of
            // 4000 bytes at 6000 is joined to them into 5904 bytes at 4096, and since 4096 + 5904
            // reaches 10000, all of it goes.
            int transferable = at + (ulong)bytes.Length >= fileSize ? bytes.Length : bytes.Length / Page * Page;

            if (transferable > 0 && !owner.TransferData(keys, at, (ulong)transferable, bytes[..transferable], 0))
            {
                return false;
            }

            // The part past the last whole page is kept with its position, and it may be empty
            // when everything was sent.
            pending = [.. bytes[transferable..]];
            pendingOffset = at + (ulong)transferable;
            return true;
        }

        public void Finish()
        {
            if (pending.Length is not 0)
            {
                // Only bytes short of a page are still held here, so this answers the tail that no
                // later write will complete.
                owner.TransferData(keys, pendingOffset, (ulong)pending.Length, pending, 0);
            }

            // The answer is recorded like the rest, or a copy that never completed leaves nothing said about it.
            Report(owner.log, owner.Display, keys, (uint)CfOperation.TransferData, 0, 0);
            // Removed only after the last answer, so a cancellation arriving before then still
            // finds this fetch.
            owner.Finished(this);
        }

        public void Fail(SyncRootFailure failure)
        {
            // A failure answers the whole requested range with the status and no data, whatever
            // part was already sent.
            owner.TransferData(keys, offset, length, default, Status(failure));
            // Recorded with a result of zero, so the entry shows the failure status rather than a
            // refusal by the service.
            Report(owner.log, owner.Display, keys, (uint)CfOperation.TransferData, Status(failure), 0);
            owner.Finished(this);
        }
    }
}
