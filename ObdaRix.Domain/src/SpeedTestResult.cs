namespace ObdaRix.Domain;

/// <summary>A graded measurement: the quality the link test recommends and the verdict that recommendation earns.</summary>
public sealed record SpeedTestResult(LinkMeasurement Measurement, QualityLevel Recommendation)
{
    /// <summary>Excellent where the highest quality is recommended, good for high, slow for anything lower.</summary>
    public SpeedTestVerdict Verdict => Recommendation switch
    {
        QualityLevel.Highest => SpeedTestVerdict.Excellent,
        QualityLevel.High => SpeedTestVerdict.Good,
        _ => SpeedTestVerdict.Slow
    };
}
