/*
 * Links a finished smoothness check to its contributor and machine, and gives the link rate in
 * 100-megabit steps.
 */
namespace ObdaRix.Domain;

using System;

public sealed record SharedSmoothnessResult( FinishedSmoothness Finished, Guid ContributorId, SharedComputer Computer )
{
    const double MegabitsStep = 100.0;

    const int    MostMegabits = 100_000;

    public int? LinkMegabits
    {
        get {
            if ( this.Finished.Setup.LinkRate is not BitRate linkRate )
                return null;

            var rounded = Math.Round( linkRate.Megabits / MegabitsStep, MidpointRounding.AwayFromZero );
            // Rates under 50 Mb/s round to 0 and give null, as does NaN.
            if ( rounded is not >= 1 )
                return null;

            // 1,250 Mb/s rounds to 1,300, and 123,456 Mb/s is capped at 100,000.
            return (int)( Math.Min( rounded, MostMegabits/MegabitsStep ) * MegabitsStep );

        }
    }
}
