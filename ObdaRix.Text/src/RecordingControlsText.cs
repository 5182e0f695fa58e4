namespace ObdaRix.Text;

/// <summary>
/// The toolbar shown while a recording runs — Pause/Resume, Stop and the microphone source — and the tray tip that
/// announces a recording with its elapsed time.
/// </summary>
public sealed class RecordingControlsText(TextCatalog text)
{
    public string Controls => text.Get("screenshots.recordingControls");
    public string Paused => text.Get("screenshots.recordingPaused");

    /// <summary>
    /// Short forms; PauseRecording and ResumeRecording below are the longer labels for the same
    /// toggle.
    /// </summary>
    public string Pause => text.Get("screenshots.pause");
    public string Resume => text.Get("screenshots.resume");
    public string Stop => text.Get("common.stop");

    /// <summary>The button while recording, whose press pauses it.</summary>
    public string PauseRecording => text.Get("screenshots.pauseRecording");

    /// <summary>The same button while paused, whose press resumes.</summary>
    public string ResumeRecording => text.Get("screenshots.resumeRecording");

    public string StopRecording => text.Get("screenshots.stopRecording");
    public string MicrophoneSource => text.Get("screenshots.microphoneSource");
    public string SameAsSystem => text.Get("screenshots.microphoneSameAsSystem");

    /// <summary>
    /// Uses the same invariant clock as the recording window, so the tip and the toolbar show
    /// identical times.
    /// </summary>
    public string TrayTip(System.TimeSpan shown) => text.Format("screenshots.recordingTrayTip", RecordingText.Clock(shown));
}
