using System.Diagnostics;
using System.Security.Principal;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.Storage;
using Windows.Storage.Provider;

namespace ObdaRix.Infrastructure.Files;

/// <summary>
/// The Displays' file locations as Windows keeps them: one sync root per Display, registered with the
/// shell under this user, in a folder of the Display's name under <c>%USERPROFILE%\ObdaRix</c>.
/// </summary>
/// <remarks>
/// Windows remembers the registrations across runs, which is what <see cref="Registered"/> reads back;
/// this process connects to each location only while it serves the Display.
/// </remarks>
public sealed class FileSyncRoots : IFileSyncRoots, IDisposable
{
    /// <summary>The provider part of every sync root id this app registers: "ObdaRix!user SID!display".</summary>
    private const string Provider = "ObdaRix";

    private readonly ILog log;
    private readonly string executablePath;
    private readonly SkippedUploads skipped;
    private readonly Dictionary<InstallationId, SyncRoot> roots = [];
    private readonly Lock gate = new();

    public FileSyncRoots(ILog log, string executablePath, ISettingsStore settings)
    {
        this.log = log;
        this.executablePath = executablePath;
        skipped = new SkippedUploads(settings);
    }

    private static string Folders =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), Provider);

    public IReadOnlyList<FileSyncRootEntry> Registered()
    {
        try
        {
            return StorageProviderSyncRootManager.GetCurrentSyncRoots()
                .Select(info => (Display: DisplayOf(info.Id), info.DisplayNameResource))
                .Where(entry => entry.Display is not null)
                .Select(entry => new FileSyncRootEntry(entry.Display!.Value, entry.DisplayNameResource))
                .ToList();
        }
        catch (Exception fault)
        {
            log.Write(LogLevel.Warning, "files", $"Windows did not list the file locations: 0x{fault.HResult:X8}");
            return [];
        }
    }

    public bool Connect(InstallationId display, string name, IFileSyncRootListener listener)
    {
        lock (gate)
        {
            if (!roots.TryGetValue(display, out var root))
            {
                if ((RegisteredPath(display) ?? Register(display, name)) is not { } path)
                {
                    return false;
                }

                root = new SyncRoot(display, path, log, skipped);
                roots[display] = root;
            }

            return root.Connect(listener);
        }
    }

    /// <summary>
    /// Ends the Display's location: the connection, the placeholders (what was copied stays, as plain
    /// files), the registration, and the folder once nothing is left in it.
    /// </summary>
    public void Remove(InstallationId display)
    {
        SyncRoot? root;
        lock (gate)
        {
            if (roots.Remove(display, out root))
            {
                root.Dispose();
            }
        }

        var path = root?.Path ?? RegisteredPath(display);
        if (path is not null)
        {
            using var left = new SyncRoot(display, path, log, skipped);
            left.RemoveContents();
            skipped.ForgetUnder(path);
        }

        try
        {
            StorageProviderSyncRootManager.Unregister(Id(display));
        }
        catch (Exception fault)
        {
            log.Write(LogLevel.Warning, "files", $"Windows kept the file location of {display}: 0x{fault.HResult:X8}");
        }

        if (path is not null && Directory.Exists(path) && !Directory.EnumerateFileSystemEntries(path).Any())
        {
            try
            {
                Directory.Delete(path);
            }
            catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
            {
                log.Write(LogLevel.Debug, "files", $"The emptied folder of {display} stays: {fault.GetType().Name}");
            }
        }
    }

    /// <summary>Removes every location this app registered, as uninstalling does (--remove-files).</summary>
    public void RemoveAll()
    {
        foreach (var entry in Registered())
        {
            Remove(entry.Display);
        }
    }

    public void ShowRoots(InstallationId display, IReadOnlyList<FileRootFolder> roots) => Root(display)?.ShowRoots(roots);

    public FileLocation? ShownFolder(InstallationId display, uint root, IReadOnlyList<string> path) =>
        Root(display)?.ShownFolder(root, path);

    public IReadOnlyList<FileLocation> ShownFolders(InstallationId display) => Root(display)?.ShownFolders() ?? [];

    public void Refresh(InstallationId display, FileLocation folder, IReadOnlyList<FileEntry> entries) =>
        Root(display)?.Refresh(folder, entries);

    public void LookAgain(InstallationId display) => Root(display)?.LookAgain();

    public Task<ulong?> LocalSize(InstallationId display, FileLocation folder) =>
        Task.Run(() => Root(display)?.LocalSize(folder));

    /// <summary>Opens the Display's location in Explorer.</summary>
    public Task<bool> Reveal(InstallationId display) => Task.Run(() =>
    {
        if (Root(display)?.Path is not { } path || !Directory.Exists(path))
        {
            return false;
        }

        try
        {
            using var explorer = Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            return true;
        }
        catch (Exception fault) when (fault is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            log.Write(LogLevel.Warning, "files", $"Explorer did not open the location of {display}: {fault.GetType().Name}");
            return false;
        }
    });

    public void Dispose()
    {
        lock (gate)
        {
            foreach (var root in roots.Values)
            {
                root.Dispose();
            }

            roots.Clear();
        }
    }

    private SyncRoot? Root(InstallationId display)
    {
        lock (gate)
        {
            return roots.GetValueOrDefault(display);
        }
    }

    /// <summary>Registers a new location in a free folder of the Display's name, or null when Windows refuses.</summary>
    private string? Register(InstallationId display, string name)
    {
        var path = Path.Combine(Folders, WindowsNames.Free(name, taken => Path.Exists(Path.Combine(Folders, taken))));
        try
        {
            Directory.CreateDirectory(path);
            StorageProviderSyncRootManager.Register(new StorageProviderSyncRootInfo
            {
                Id = Id(display),
                Path = StorageFolder.GetFolderFromPathAsync(path).AsTask().GetAwaiter().GetResult(),
                DisplayNameResource = name,
                IconResource = $"{executablePath},0",
                Version = "1",
                HydrationPolicy = StorageProviderHydrationPolicy.Full,
                HydrationPolicyModifier = StorageProviderHydrationPolicyModifier.None,
                // Each folder is listed by the Display the first time it is opened.
                PopulationPolicy = StorageProviderPopulationPolicy.Full,
                InSyncPolicy = StorageProviderInSyncPolicy.Default,
                HardlinkPolicy = StorageProviderHardlinkPolicy.None,
                ShowSiblingsAsGroup = false,
            });
            return path;
        }
        catch (Exception fault)
        {
            log.Write(LogLevel.Warning, "files", $"Windows refused a file location for {display}: 0x{fault.HResult:X8}");
            return null;
        }
    }

    private string? RegisteredPath(InstallationId display)
    {
        try
        {
            return StorageProviderSyncRootManager.GetSyncRootInformationForId(Id(display))?.Path?.Path;
        }
        catch (Exception)
        {
            // Not registered: Windows answers with an error rather than nothing.
            return null;
        }
    }

    private static string Id(InstallationId display) => $"{Provider}!{UserSid()}!{display}";

    private static InstallationId? DisplayOf(string id) =>
        id.Split('!') is [Provider, var user, var display] && user == UserSid() && Guid.TryParse(display, out var value)
            ? new InstallationId(value)
            : null;

    private static string UserSid()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return identity.User?.Value ?? "";
    }
}
