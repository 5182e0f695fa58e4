using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One listing row inside a root folder: a file or folder, with the metadata a
/// details view needs.
/// </summary>
public sealed record FileEntry(
    ulong Id,
    string Name,
    bool IsFolder,
    ulong Size,
    DateTimeOffset Modified,
    DateTimeOffset Created,
    bool IsHidden,
    bool IsReadOnly);
