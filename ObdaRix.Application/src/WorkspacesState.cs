namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>The whole of what the Workspaces page configures.</summary>
public sealed record WorkspacesState(ShortcutRowState Row, IReadOnlyList<Workspace> Workspaces);
