namespace ObdaRix.Domain;

/// <summary>
/// A named arrangement of windows the owner can raise with a keystroke. The name is
/// for the file, not the switcher: the switcher labels a workspace by its key,
/// because 1 through 9 already tell you which one you chose.
/// </summary>
public sealed record Workspace(WorkspaceNumber Number, string Name, IReadOnlyList<SavedWindow> Windows)
{
    /// <summary>
    /// A workspace never holds more windows than this.
    /// </summary>
    public const int MaxWindows = 30;

    public const int MaxNameLength = 40;

    /// <summary>
    /// The name to keep: the owner's own words, trimmed, and only when there are
    /// words to keep. Whitespace means they pressed Rename and changed their mind.
    /// </summary>
    public static string? Named(string typed)
    {
        var name = typed.Trim();
        // Null for an all-blank entry or one longer than MaxNameLength after trimming; the cap
        // applies to the trimmed length.
        return name is { Length: > 0 and var length } && length <= MaxNameLength ? name : null;
    }
}
