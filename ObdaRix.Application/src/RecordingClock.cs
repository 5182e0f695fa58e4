using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>What a recording's sources and running time come to, for its format.</summary>
public static class RecordingClock
{
    /// <summary>What the chosen sources put in the recording.</summary>
    public static RecordingAudio Audio(bool microphone, bool computerSound) => (microphone, computerSound) switch
    {
        (true, true) => RecordingAudio.Both,
        (true, false) => RecordingAudio.Microphone,
        (false, true) => RecordingAudio.ComputerSound,
        _ => RecordingAudio.None,
    };

    /// <summary>The time the clock shows: a GIF's never goes past <see cref="GifPlan.MaxLength"/>.</summary>
    public static TimeSpan Shown(RecordingFormat format, TimeSpan elapsed) =>
        format == RecordingFormat.Gif && elapsed > GifPlan.MaxLength ? GifPlan.MaxLength : elapsed;

    /// <summary>Whether the recording has reached its format's longest length; only a GIF has one.</summary>
    public static bool IsFull(RecordingFormat format, TimeSpan elapsed) =>
        format == RecordingFormat.Gif && elapsed >= GifPlan.MaxLength;
}
