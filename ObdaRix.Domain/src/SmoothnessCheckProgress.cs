namespace ObdaRix.Domain;

using System;

// Where a smoothness check stands: moving along with the fraction done and the time
// left, or awaiting its report once the run is over.
public abstract record SmoothnessCheckProgress
{
    public static readonly SmoothnessCheckProgress AwaitingReport = new AwaitingReportProgress();


    /// <summary>
    /// With a private constructor, only the nested records can derive, so a progress is always
    /// Moving or AwaitingReport.
    /// </summary>
    private SmoothnessCheckProgress()
    { }


    /// <summary>
    /// A zero span with non-negative elapsed goes to AwaitingReport before the division. A negative
    /// elapsed clamps to fraction 0.
    /// </summary>
    public static SmoothnessCheckProgress After( TimeSpan elapsed, TimeSpan span ) =>
        elapsed >= span ? AwaitingReport : new Moving(Math.Clamp(elapsed/span, 0, 1), span - elapsed);


    public sealed record Moving( double Fraction, TimeSpan TimeLeft ) : SmoothnessCheckProgress;

    public sealed record AwaitingReportProgress : SmoothnessCheckProgress
    { }
}
