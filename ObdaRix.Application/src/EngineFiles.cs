namespace ObdaRix.Application;

/// <summary>
/// The engine-files checkbox: whether ObdaRix manages the
/// connection's serviceability machinery or the connection lives alone.
/// </summary>
/// <remarks>
/// Both machines share this type so the persisted value reads identically
/// everywhere, even where one side ignores it. An unreadable or absent
/// value defaults to zero, each machine's unchecked state.
/// </remarks>
public readonly record struct EngineFiles(uint Value);
