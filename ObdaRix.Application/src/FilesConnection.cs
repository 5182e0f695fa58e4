using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One row of the files grid — a display the server can reach for files.
/// </summary>
public sealed record DisplayFilesRow(InstallationId Display, string Name, DisplayFilesState State, bool IsTouchDisplay = false);

/// <summary>
/// Counts of the files traffic: requests, downloads, uploads, failures and the bytes moved each way.
/// </summary>
internal sealed class FilesTally
{
    /// <summary>
    /// Counts of requests, separate from the byte totals.
    /// </summary>
    public int Requests { get; set; }
    public int Downloads { get; set; }
    public int Uploads { get; set; }
    public int Failures { get; set; }
    /// <summary>
    /// Long, so byte totals past two gigabytes do not overflow; MovedContent reads these.
    /// </summary>
    public long BytesIn { get; set; }
    public long BytesOut { get; set; }

    /// <summary>Whether any content moved in either direction.</summary>
    public bool MovedContent => BytesIn > 0 || BytesOut > 0;
}

/// <summary>
/// Callbacks a files connection raises: when to wake next, a broken link with its reason text, and
/// a file location that has gone stale.
/// </summary>
internal sealed record FilesConnectionHooks(
    Action<TimeSpan> WakeIn,
    Action<string> Broken,
    Action<FileLocation> Stale);
