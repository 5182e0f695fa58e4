namespace ObdaRix.Domain;

/// <summary>
/// What a homeowner wants to ask for: the quality the link test picked for their link, or the one they chose themselves.
/// </summary>
public readonly record struct QualityChoice
{
    /// <summary>The default choice: whatever the link test recommends.</summary>
    public static readonly QualityChoice Recommended = new(null);

    /// <summary>
    /// The constructor is private, so a choice comes only from Recommended (null) or Level
    /// (pinned). A null level is the sole way to defer to the recommendation.
    /// </summary>
    private QualityChoice(QualityLevel? level) => ChosenLevel = level;

    /// <summary>A choice that stays pinned where the homeowner put it, whatever any measurement says.</summary>
    public static QualityChoice Level(QualityLevel level) => new(level);

    /// <summary>The pinned level, or null where the link test's recommendation is asked for.</summary>
    public QualityLevel? ChosenLevel { get; }

    /// <summary>The quality actually asked of the host, given the recommendation it resolves against.</summary>
    public QualityLevel RequestedLevel(QualityLevel recommendation) => ChosenLevel ?? recommendation;
}
