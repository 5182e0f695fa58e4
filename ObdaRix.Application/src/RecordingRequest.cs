using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>What to record and what to mix in with it.</summary>
/// <remarks>
///     <para>
///         <paramref name="Window" /> is the handle of the window to record alone, together with
///         the <paramref name="Area" /> that window covers. Left empty the area is recorded
///         straight.
///     </para>
///     <para>
///         <paramref name="MicrophoneId" /> is the capture device to record from, by its device
///         id. Empty records the system's default microphone.
///     </para>
/// </remarks>
public sealed record RecordingRequest(
    string File,
    DesktopRect Area,
    RecordingPlan Plan,
    bool Microphone,
    bool ComputerSound,
    bool ShowsPointer,
    nint? Window = null,
    string? MicrophoneId = null
);
