namespace ObdaRix.Domain;

public sealed partial class SlowdownDetector
{
    /// <summary>Whether congestion at this level is worth noting: only a level with a lower rung
    /// to go to can be offered one.</summary>
    private bool WatchesLevel => QualityLevels.Lower(level) is not null;
}
