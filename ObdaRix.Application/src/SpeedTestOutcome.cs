using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>How a speed test ended: a measured link, a confirmed carried rate, or a named failure.</summary>
internal abstract record SpeedTestOutcome
{
    /// <summary>
    /// Private constructor closes the hierarchy, so exactly these three outcomes exist.
    /// </summary>
    private SpeedTestOutcome() { }

    public sealed record Measured(LinkMeasurement Measurement) : SpeedTestOutcome;

    /// <summary>
    /// Carries only a rate, with no full measurement.
    /// </summary>
    public sealed record Confirmed(BitRate Carried) : SpeedTestOutcome;

    public sealed record Failed(SpeedTestFailure Failure) : SpeedTestOutcome;
}
