namespace ObdaRix.Domain;

/// <summary>
/// What the app is asked to do about the display volume: a level to write and a level to send,
/// each absent when nothing is to be done.
/// </summary>
public readonly record struct SoundVolumeActions(SoundVolume? Write, SoundVolume? Send);
