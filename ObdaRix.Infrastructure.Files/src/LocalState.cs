namespace ObdaRix.Infrastructure.Files;

/// <summary>What an item on disk is to the facility: a placeholder or not, in sync with the Display or changed
/// here, a folder not yet fully listed, and the root and item its identity names.</summary>
/// <remarks>The default is a plain item the facility knows nothing of.</remarks>
internal readonly record struct LocalState(bool IsPlaceholder, bool IsInSync, bool IsPartial, uint Root, ulong Item);
