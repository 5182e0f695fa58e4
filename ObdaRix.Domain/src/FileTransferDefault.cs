namespace ObdaRix.Domain;

/// <summary>
/// What an upload's priority is when nothing has been chosen for it.
/// </summary>
public sealed class FileTransferDefault
{
    /// <summary>
    /// Whether uploads without a choice of their own are prioritized.
    /// </summary>
    public bool Prioritizes { get; set; }

    /// <summary>
    /// Whether an upload to <paramref name="panel"/> over <paramref name="measurement"/> starts
    /// prioritized: only when both are known and the link carries raw frames for the panel.
    /// </summary>
    public static bool StartsPrioritized(LinkMeasurement? measurement, DisplayPanel? panel) =>
        measurement is not null && panel is not null && QualityPolicy.CarriesRaw(measurement, panel);
}
