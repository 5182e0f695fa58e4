namespace ObdaRix.Presentation;

/// <summary>The recording in progress as the tray sees it: its state, and stop and pause.</summary>
public interface IRunningRecording
{
    event Action? StateChanged;

    /// <summary>null when there is no clip to pause or stop.</summary>
    RecordingState? State { get; }

    void Stop();

    void TogglePause();
}
