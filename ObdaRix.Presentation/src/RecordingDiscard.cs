namespace ObdaRix.Presentation;

/// <summary>When closing a recording's card asks before the take is thrown away.</summary>
internal static class RecordingDiscard
{
    /// <summary>A take shorter than this, one step of the trim knobs, is not worth a question.</summary>
    private static readonly TimeSpan Shortest = TimeSpan.FromSeconds(1);

    public static bool ConfirmsDiscard(this TimeSpan duration) => duration >= Shortest;
}
