using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>What the user asked for when capture began.</summary>
/// <remarks>
///     <para>
///         <paramref name="MicrophoneId" /> is which microphone to record and empty for the
///         system default. See <see cref="RecordingRequest.MicrophoneId" />.
///     </para>
///     <para><paramref name="ShowsPointer" /> says whether the cursor is part of the picture.</para>
/// </remarks>
public sealed record RecordingOptions(
    bool Microphone,
    bool ComputerSound,
    RecordingFormat Format,
    bool ShowsPointer,
    string? SaveFolder,
    AfterCapture AfterCapture,
    string? MicrophoneId = null
)
{
    /// <summary>What the chosen sources put in the recording.</summary>
    public RecordingAudio Audio =>
        Format == RecordingFormat.Gif ? RecordingAudio.None : RecordingClock.Audio(Microphone, ComputerSound);
}

/// <summary>Where the recording is, for the indicator.</summary>
public sealed record RecordingSummary(
    RecordingFormat Format,
    TimeSpan Duration,
    RecordingAudio Audio,
    RecordingSource Source,
    bool Paused,
    RecordingOptions Options
);
