using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One shared folder offered to the display as a single item.
/// </summary>
public sealed record FileRootFolder(
    uint Id,
    string Name,
    bool IsReadOnly);
