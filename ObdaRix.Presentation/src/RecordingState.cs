namespace ObdaRix.Presentation;

/// <summary>UI state for the recording panel and tray.</summary>
public sealed record RecordingState(TimeSpan Shown, bool IsPaused);
