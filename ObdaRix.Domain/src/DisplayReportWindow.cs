namespace ObdaRix.Domain;

/// <summary>
/// One report of a smoothness check, covering the seconds since the last
/// report or, for the last one, since the motion was asked for.
/// </summary>
/// <param name="FramesRefused">Frames the display holds a refusal for.</param>
/// <param name="FramesUnshown">Frames nothing has accounted for.</param>
/// <param name="Latency">The capture-to-present distribution, omitted when none was measurable.</param>
public sealed record DisplayReportWindow(
    TimeSpan Length,
    int FramesShown,
    int FramesRefused = 0,
    int FramesUnshown = 0,
    LatencySummary? Latency = null)
{
    /// <summary>
    /// Each count is floored at zero before adding, so a negative value cannot cancel the other;
    /// long keeps the sum from overflowing int.
    /// </summary>
    public long FramesLost => Math.Max(FramesRefused, 0L) + Math.Max(FramesUnshown, 0L);
}
