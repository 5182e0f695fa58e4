namespace ObdaRix.Domain;

/// <summary>How many pictures were admitted, how many waited, how many were lost to the link and how many were skipped while it was busy.</summary>
public readonly record struct PictureBeat(long Admitted, long Waited, long LostToLink, long LinkBusySkips)
{
    /// <summary>The share of admitted pictures that waited.</summary>
    public double WaitedShare => Admitted > 0 ? Waited / (double)Admitted : 0;
}
