namespace ObdaRix.Domain;

/// <summary>
/// An app previously saved, kept so it can be named and found again.
/// </summary>
public sealed record SavedApp(
    string? AppUserModelId,
    string? ExePath,
    string? ExeFileName,
    string? Name)
{
    /// <summary>
    /// Whether <paramref name="other" /> names the same program: the same
    /// app user model id when both have one, otherwise the same executable
    /// path or file name.
    /// </summary>
    public bool IsSameApp(SavedApp other)
    {
        // Ids are compared only when both sides have one; otherwise the executable is matched.
        var identity = AppUserModelId;

        if (identity is not null && other.AppUserModelId is not null)
            return string.Equals(identity, other.AppUserModelId, StringComparison.OrdinalIgnoreCase);

        // Either the full path or the file name alone matching is enough, so the same exe in two
        // folders counts as the same app; a missing path matches nothing, while two null file names compare equal.
        return (ExePath is not null && string.Equals(ExePath, other.ExePath, StringComparison.OrdinalIgnoreCase))
            || string.Equals(ExeFileName, other.ExeFileName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether this is File Explorer.</summary>
    public bool IsFileExplorer =>
        string.Equals(ExeFileName, "explorer.exe", StringComparison.OrdinalIgnoreCase);
}
