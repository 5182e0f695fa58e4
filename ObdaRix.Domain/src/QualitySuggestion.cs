namespace ObdaRix.Domain;

/// <summary>
/// A suggested quality level to move to, with the kind of suggestion it is.
/// </summary>
public abstract record QualitySuggestion(QualityLevel Level)
{
    /// <summary>A suggestion to switch down to the given level.</summary>
    public sealed record SwitchDown(QualityLevel Level) : QualitySuggestion(Level);

    /// <summary>A suggestion to use the recommended level.</summary>
    public sealed record UseRecommended(QualityLevel Level) : QualitySuggestion(Level);
}
