namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Replaces a file's whole content so that a reader, or a crash, sees either the old bytes or the new
/// ones: the bytes go to a sibling first and then take the file's place in one rename.
/// </summary>
internal static class AtomicFile
{
    public static void Write(string path, ReadOnlySpan<byte> bytes)
    {
        if (Path.GetDirectoryName(path) is { Length: > 0 } folder)
        {
            Directory.CreateDirectory(folder);
        }

        var sibling = path + ".new";
        using (var stream = new FileStream(sibling, FileMode.Create, FileAccess.Write, FileShare.None))
        {
            stream.Write(bytes);
            // On the disk before the rename, or a power cut could publish an empty file.
            stream.Flush(flushToDisk: true);
        }

        File.Move(sibling, path, overwrite: true);
    }
}
