using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One remote installation that has published at least one root, with its
/// stable identity and display name.
/// </summary>
public sealed record FileSyncRootEntry(
    InstallationId Display,
    string Name);
