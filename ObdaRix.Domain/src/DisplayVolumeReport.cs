namespace ObdaRix.Domain;

/// <summary>
/// One refresh of the display's volume controls: the current state, when known, plus which
/// controls can actuate.
/// </summary>
public sealed record DisplayVolumeReport(
    SoundVolume? Volume,
    bool CanSetLevel,
    bool CanSetMute);
