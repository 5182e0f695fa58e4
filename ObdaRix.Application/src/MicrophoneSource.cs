using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>A microphone the Computer can listen to, by its endpoint identifier and display name.</summary>
public sealed record MicrophoneSource(string Id, string Name);
