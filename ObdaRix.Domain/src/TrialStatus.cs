namespace ObdaRix.Domain;

/// <summary>
/// How long a signed trial grant still runs.
/// </summary>
public readonly record struct TrialStatus(long DaysLeft)
{
    /// <summary>
    /// Days left at or below which the trial counts as ending soon.
    /// </summary>
    public const long EndingSoonDays = 2;

    /// <summary>Whether at most <see cref="EndingSoonDays"/> days remain.</summary>
    public bool IsEndingSoon => DaysLeft <= EndingSoonDays;

    /// <summary>Days remaining onto the end timestamp: a trial down to the second leaves one.</summary>
    public static TrialStatus Until(DateTimeOffset end, DateTimeOffset now)
    {
        // Partial days round up, so 1.2 days left gives 2; a negative span rounds toward zero and
        // the Max keeps an expired trial at 0.
        var ceil = (long)Math.Ceiling((end - now).TotalDays);
        return new(Math.Max(0, ceil));
    }
}
