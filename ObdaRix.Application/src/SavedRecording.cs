namespace ObdaRix.Application;

/// <summary>
///     <paramref name="FellBack" /> says that the recording was put somewhere other than first
///     intended.
/// </summary>
public sealed record SavedRecording(string File, bool FellBack);
