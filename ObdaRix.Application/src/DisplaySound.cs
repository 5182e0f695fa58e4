using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One display's sound: what is happening, whether that display is muted,
/// and whether the sound is turned off on it.
/// </summary>
public sealed record DisplaySound(
    InstallationId Display, SoundFact Fact, bool IsDisplayMuted, bool IsTurnedOffOnDisplay);
