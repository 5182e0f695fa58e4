using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Files;

/// <summary>
/// The local items a Display refused to take, kept in settings so that each is not offered to it again
/// until it changes.
/// </summary>
internal sealed class SkippedUploads(ISettingsStore settings)
{
    internal static readonly SettingKey<List<SkippedUpload>> Key = new("files.skippedUploads", []);

    private readonly Lock gate = new();

    /// <summary>Whether the item was refused as it is now: same path, size and time of last change.</summary>
    public bool IsSkipped(string path, long size, DateTimeOffset modified)
    {
        lock (gate)
        {
            return settings.Read(Key).Contains(new SkippedUpload(path, size, modified));
        }
    }

    public void Skip(string path, long size, DateTimeOffset modified)
    {
        lock (gate)
        {
            settings.Write(Key, [.. Others(path), new SkippedUpload(path, size, modified)]);
        }
    }

    public void Forget(string path)
    {
        lock (gate)
        {
            if (settings.Read(Key).Any(skipped => Same(skipped.Path, path)))
            {
                settings.Write(Key, Others(path));
            }
        }
    }

    /// <summary>Forgets every item under a folder, for a location that goes away.</summary>
    public void ForgetUnder(string folder)
    {
        var prefix = Path.TrimEndingDirectorySeparator(folder) + Path.DirectorySeparatorChar;
        lock (gate)
        {
            var all = settings.Read(Key);
            var kept = all.Where(skipped => !skipped.Path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)).ToList();
            if (kept.Count != all.Count)
            {
                settings.Write(Key, kept);
            }
        }
    }

    private List<SkippedUpload> Others(string path) =>
        settings.Read(Key).Where(skipped => !Same(skipped.Path, path)).ToList();

    private static bool Same(string one, string other) => string.Equals(one, other, StringComparison.OrdinalIgnoreCase);
}

internal sealed record SkippedUpload(string Path, long Size, DateTimeOffset Modified);
