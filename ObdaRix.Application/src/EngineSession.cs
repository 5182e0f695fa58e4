namespace ObdaRix.Application;

/// <summary>Identifier of an engine session.</summary>
public readonly record struct EngineSession(uint Value);
