using System.Globalization;
using System.Text;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// The process's log: one line per record in <c>name</c> under a folder, rolled to <c>name.1</c>,
/// <c>name.2</c>, ... (before the extension) once a file would pass its size, keeping at most the given
/// number of files in all.
/// </summary>
/// <remarks>
/// Every line is written through at once, so a crash loses nothing already logged. A log that cannot be
/// written has nowhere to report that, so the failure is dropped and the next line tries again.
/// </remarks>
public sealed class RotatingLog : ILog, IDisposable
{
    private readonly string folder;
    private readonly long fileBytes;
    private readonly int keptFiles;
    private readonly TimeProvider time;
    private readonly string name;
    private readonly Lock gate = new();
    private FileStream? file;

    public RotatingLog(string folder, long fileBytes, int keptFiles, TimeProvider time, string name)
    {
        this.folder = folder;
        this.fileBytes = fileBytes;
        this.keptFiles = Math.Max(1, keptFiles);
        this.time = time;
        this.name = name;
    }

    /// <summary>Standard leaves out Debug records; Detailed writes every one.</summary>
    public LogVerbosity Verbosity { get; set; }

    /// <summary>The file being written now.</summary>
    public string CurrentPath => Path.Combine(folder, name);

    public void Write(LogLevel level, string category, string message)
    {
        if (level is LogLevel.Debug && Verbosity is LogVerbosity.Standard)
        {
            return;
        }

        var line = Encoding.UTF8.GetBytes(string.Create(
            CultureInfo.InvariantCulture,
            $"{time.GetLocalNow():yyyy-MM-dd HH:mm:ss.fff zzz} {level,-7} [{category}] {message}{Environment.NewLine}"));

        lock (gate)
        {
            try
            {
                file ??= Open();
                // A line longer than a whole file still goes in, alone in a file of its own.
                if (file.Length > 0 && file.Length + line.Length > fileBytes)
                {
                    Roll();
                }

                file.Write(line);
                file.Flush();
            }
            catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
            {
                file?.Dispose();
                file = null;
            }
        }
    }

    public void Dispose()
    {
        lock (gate)
        {
            file?.Dispose();
            file = null;
        }
    }

    private FileStream Open()
    {
        Directory.CreateDirectory(folder);
        return new FileStream(CurrentPath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
    }

    /// <summary>Moves each rolled file one place older, dropping the oldest, and starts a new current file.</summary>
    private void Roll()
    {
        file!.Dispose();
        file = null;

        File.Delete(Rolled(keptFiles - 1));
        for (var index = keptFiles - 2; index >= 1; index--)
        {
            if (File.Exists(Rolled(index)))
            {
                File.Move(Rolled(index), Rolled(index + 1));
            }
        }

        if (keptFiles > 1)
        {
            File.Move(CurrentPath, Rolled(1));
        }

        // Kept at one file, the current one was the oldest and is gone: the roll starts it empty.
        file = Open();
    }

    /// <summary>For example "obdarix.2.log" for "obdarix.log"; index 0 is the current file.</summary>
    private string Rolled(int index) => index == 0
        ? CurrentPath
        : Path.Combine(folder, $"{Path.GetFileNameWithoutExtension(name)}.{index}{Path.GetExtension(name)}");
}
