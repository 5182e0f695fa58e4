using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Where a file entry lives: which shared root, the path beneath it, and the
/// entry's own id.
/// </summary>
public sealed record FileLocation(
    uint Root,
    IReadOnlyList<string> Path,
    ulong Item)
{
    /// <summary>The root folder itself.</summary>
    public static FileLocation RootFolder(uint root) =>
        new(root, Array.Empty<string>(), 0ul);

    /// <summary>
    /// The location of a child entry: this path extended by the child's name.
    /// </summary>
    public FileLocation Child(string name, ulong item) => new(
        Root,
        [.. Path, name],
        item);
}
