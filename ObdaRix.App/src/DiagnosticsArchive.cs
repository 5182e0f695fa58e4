using System.IO.Compression;
using System.Text;

namespace ObdaRix.App;

/// <summary>
/// The archive a person sends to support: every log file, the settings and the description of this
/// PC's graphics cards and displays, in one zip.
/// </summary>
/// <param name="logs">The log folder; each file in it goes under <c>Logs/</c>.</param>
/// <param name="settings">The settings file.</param>
/// <param name="hardware">Describes the graphics cards and displays when the archive is made.</param>
internal sealed class DiagnosticsArchive(string logs, string settings, Func<string> hardware)
{
    /// <summary>Writes the archive to <paramref name="path"/>, replacing a file already there.</summary>
    public void Export(string path)
    {
        using var file = new FileStream(path, FileMode.Create, FileAccess.Write);
        using var archive = new ZipArchive(file, ZipArchiveMode.Create);

        if (Directory.Exists(logs))
        {
            foreach (var log in Directory.EnumerateFiles(logs))
            {
                Add(archive, log, $"Logs/{Path.GetFileName(log)}");
            }
        }

        if (File.Exists(settings))
        {
            Add(archive, settings, Path.GetFileName(settings));
        }

        using var description = new StreamWriter(archive.CreateEntry("hardware.txt").Open(), Encoding.UTF8);
        description.Write(hardware());
    }

    /// <summary>
    /// Opened for reading alongside its writer: the log being written and the settings stay open
    /// in the app while they are copied.
    /// </summary>
    private static void Add(ZipArchive archive, string source, string name)
    {
        using var read = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        using var entry = archive.CreateEntry(name).Open();
        read.CopyTo(entry);
    }
}
