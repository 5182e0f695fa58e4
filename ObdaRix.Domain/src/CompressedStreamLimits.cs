namespace ObdaRix.Domain;

/// <summary>
/// The one place the compressed path's frame cadence and bit-rate ceiling are derived, so every
/// caller sizes its stream the same way.
/// </summary>
public static class CompressedStreamLimits
{
    /// <summary>The lowest rate a configured limit may have to take effect.</summary>
    public static readonly BitRate MinimumBitRateLimit = BitRate.MegabitsPerSecond(5);

    /// <summary>The highest rate a configured limit may have to take effect.</summary>
    public static readonly BitRate MaximumBitRateLimit = BitRate.MegabitsPerSecond(500);

    /// <summary>The rate suggested for the limit when its control has no stored value.</summary>
    public static readonly BitRate SuggestedBitRateLimit = BitRate.MegabitsPerSecond(200);

    /// <summary>A cap's rate in its one home, named once so callers do not each cast to frames per second themselves.</summary>
    public static FrameRate Rate(this FrameRateCap cap) => new((int)cap);

    /// <summary>
    /// The rate a compressed stream ceilings its bit rate at: its level's rate, unless the settings carry a limit
    /// that is present and inside the control's range, in which case whichever of the two is lower, so a
    /// configured ceiling is never exceeded and an absent or out-of-range value reads back as no ceiling at all.
    /// </summary>
    public static BitRate Limiting(this BitRate? limit, BitRate levelRate) =>
        limit is { } configured && configured >= MinimumBitRateLimit && configured <= MaximumBitRateLimit
            ? BitRate.Min(levelRate, configured)
            : levelRate;
}
