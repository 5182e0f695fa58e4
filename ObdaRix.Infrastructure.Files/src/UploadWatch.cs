using Microsoft.Win32.SafeHandles;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Files;

/// <summary>
/// Finds what the person put into a Display's location or changed there, and offers each such item to the
/// listener as an upload once it has been left alone for a moment.
/// </summary>
/// <remarks>
/// A new item is a plain file or folder; a changed one is a placeholder no longer in sync. An item goes up
/// only under a parent the Display already holds, so a new folder goes before what it contains, and
/// what it contains is looked at again once it has landed.
/// </remarks>
internal sealed class UploadWatch(SyncRoot owner, ILog log, SkippedUploads skipped) : IDisposable
{
    /// <summary>How long an item must go unchanged before it is offered: a copy still arriving is not.</summary>
    private static readonly TimeSpan Quiet = TimeSpan.FromSeconds(2);

    private readonly SyncRoot owner = owner;
    private readonly ILog log = log;
    private readonly SkippedUploads skipped = skipped;
    private readonly Lock gate = new();
    private readonly HashSet<string> noticed = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Upload> running = new(StringComparer.OrdinalIgnoreCase);
    private FileSystemWatcher? watcher;
    private Timer? timer;
    private bool isDisposed;

    /// <summary>Starts watching the location, once, and looks at what is already there.</summary>
    public void Start()
    {
        lock (gate)
        {
            if (watcher is not null || isDisposed || !Directory.Exists(owner.Path))
            {
                return;
            }

            timer = new Timer(_ => Settle());
            watcher = new FileSystemWatcher(owner.Path)
            {
                IncludeSubdirectories = true,
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Size | NotifyFilters.LastWrite,
                InternalBufferSize = 64 * 1024,
            };
            watcher.Created += (_, change) => Notice(change.FullPath);
            watcher.Changed += (_, change) => Notice(change.FullPath);
            watcher.Renamed += (_, change) => Notice(change.FullPath);
            // Changes were lost when the watcher's buffer overflowed, so everything is looked at again.
            watcher.Error += (_, _) => LookAgain();
            watcher.EnableRaisingEvents = true;
        }

        LookAgain();
    }

    /// <summary>Looks at every item in the folders already listed, for uploads that were missed.</summary>
    public void LookAgain()
    {
        try
        {
            foreach (var rootFolder in Directory.Exists(owner.Path) ? Directory.EnumerateDirectories(owner.Path).ToList() : [])
            {
                // Folders not listed yet are left alone: looking into one would ask the Display for it.
                foreach (var folder in SyncRoot.LocalFolders(rootFolder).ToList())
                {
                    foreach (var item in Directory.EnumerateFileSystemEntries(folder).ToList())
                    {
                        Notice(item);
                    }
                }
            }
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Debug, "files", $"The location of {owner.Display} could not be looked through: {fault.GetType().Name}");
        }
    }

    public void Dispose()
    {
        lock (gate)
        {
            isDisposed = true;
            watcher?.Dispose();
            timer?.Dispose();
            foreach (var upload in running.Values)
            {
                upload.Close();
            }

            running.Clear();
        }
    }

    private void Notice(string path)
    {
        lock (gate)
        {
            if (isDisposed)
            {
                return;
            }

            noticed.Add(path);
            // Every notice puts the look off again, so it happens once the location has gone quiet.
            timer?.Change(Quiet, Timeout.InfiniteTimeSpan);
        }
    }

    private void Settle()
    {
        List<string> paths;
        lock (gate)
        {
            paths = [.. noticed];
            noticed.Clear();
        }

        foreach (var path in paths)
        {
            try
            {
                Look(path);
            }
            catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
            {
                log.Write(LogLevel.Debug, "files", $"An item in the location of {owner.Display} could not be looked at: {fault.GetType().Name}");
            }
        }
    }

    /// <summary>Offers the item as an upload when it is the person's and may go up now.</summary>
    private void Look(string path)
    {
        if (owner.Listener is not { } listener)
        {
            return;
        }

        // The location's root folders are the Display's own and never go up.
        var names = owner.NamesOf(path);
        FileSystemInfo item = Directory.Exists(path) ? new DirectoryInfo(path) : new FileInfo(path);
        if (names.Length < 2 || !item.Exists)
        {
            return;
        }

        var size = item is FileInfo file ? file.Length : 0;
        var modified = new DateTimeOffset(item.LastWriteTimeUtc);

        lock (gate)
        {
            if (running.TryGetValue(path, out var going))
            {
                // Changed while going up: the Display is told to drop it, and the failure that follows looks again.
                if (going.Size != (ulong)size || going.Modified != modified)
                {
                    listener.CancelUpload(owner.Display, going);
                }

                return;
            }
        }

        var state = Placeholders.State(path);
        if ((state.IsPlaceholder && state.IsInSync) || (state.IsPlaceholder && item is DirectoryInfo) || skipped.IsSkipped(path, size, modified))
        {
            return;
        }

        // A parent the Display does not hold yet brings this item with it once it lands.
        string[] parentNames = names[..^1];
        var parent = parentNames.Length == 1
            ? owner.Locate(parentNames, default)
            : owner.Locate(parentNames, Placeholders.State(Path.GetDirectoryName(path)!));
        if (parent is null)
        {
            return;
        }

        if (item is FileInfo && !IsClosed(path))
        {
            Notice(path);
            return;
        }

        Upload upload = new(this, path, parent, names[^1], item is DirectoryInfo, (ulong)size, modified,
            state.IsPlaceholder ? state.Item : null);
        lock (gate)
        {
            if (isDisposed || !running.TryAdd(path, upload))
            {
                return;
            }
        }

        listener.Upload(owner.Display, upload);
    }

    /// <summary>Whether nothing is writing to the file any more.</summary>
    private static bool IsClosed(string path)
    {
        try
        {
            using var _ = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }

    private void Ended(Upload upload)
    {
        lock (gate)
        {
            if (running.TryGetValue(upload.Path, out var current) && ReferenceEquals(current, upload))
            {
                running.Remove(upload.Path);
            }
        }

        upload.Close();
    }

    /// <summary>One item going up, read from where it lies.</summary>
    private sealed class Upload(
        UploadWatch watch, string path, FileLocation parent, string name, bool isFolder, ulong size, DateTimeOffset modified, ulong? replaces)
        : IFileUpload
    {
        private readonly Lock gate = new();
        private SafeFileHandle? handle;

        public string Path => path;

        public FileLocation Parent => parent;

        public string Name => name;

        public bool IsFolder => isFolder;

        public ulong Size => size;

        public DateTimeOffset Modified => modified;

        public ulong? Replaces => replaces;

        public int Read(ulong offset, Span<byte> into)
        {
            lock (gate)
            {
                try
                {
                    handle ??= File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                    var read = 0;
                    // A read may return less than asked before the end; the rest is read on.
                    while (read < into.Length && RandomAccess.Read(handle, into[read..], (long)offset + read) is var got and > 0)
                    {
                        read += got;
                    }

                    return read;
                }
                catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Makes the item the Display's: renamed to the name it landed under, then a placeholder in sync
        /// with the item. An item changed since it was offered is not, and the Display drops what landed.
        /// </summary>
        public bool Complete(FileEntry item, string landed)
        {
            watch.Ended(this);

            FileSystemInfo local = isFolder ? new DirectoryInfo(path) : new FileInfo(path);
            if (!local.Exists || (!isFolder && ((FileInfo)local).Length != (long)size) || new DateTimeOffset(local.LastWriteTimeUtc) != modified)
            {
                return false;
            }

            var target = path;
            try
            {
                if (landed != name)
                {
                    target = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path)!, landed);
                    if (isFolder)
                    {
                        Directory.Move(path, target);
                    }
                    else
                    {
                        File.Move(path, target);
                    }
                }
            }
            catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
            {
                return false;
            }

            var settled = Placeholders.Settle(target, parent.Root, item.Id);
            watch.skipped.Forget(path);

            // What a new folder holds can go up now that the folder is the Display's.
            if (settled && isFolder)
            {
                foreach (var inside in Directory.EnumerateFileSystemEntries(target))
                {
                    watch.Notice(inside);
                }
            }

            return settled;
        }

        public void Fail(SyncRootFailure failure)
        {
            watch.Ended(this);
            switch (failure)
            {
                // Nothing was said against the item: it goes up when it can.
                case SyncRootFailure.Offline:
                    break;
                // It changed, or went, while going up: it is looked at afresh.
                case SyncRootFailure.Cancelled:
                    watch.Notice(path);
                    break;
                // The Display, or the person, said no to it as it is.
                default:
                    watch.skipped.Skip(path, (long)size, modified);
                    watch.log.Write(LogLevel.Debug, "files", $"An item was not taken by {watch.owner.Display}: {failure}");
                    break;
            }
        }

        public void Close()
        {
            lock (gate)
            {
                handle?.Dispose();
                handle = null;
            }
        }
    }
}
