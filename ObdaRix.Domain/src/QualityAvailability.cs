namespace ObdaRix.Domain;

/// <summary>
/// Whether a quality choice is available, or what restriction binds it.
/// </summary>
public readonly record struct QualityAvailability
{
    /// <summary>Nothing restricts the choice.</summary>
    public static readonly QualityAvailability Available = new(null);

    /// <summary>
    /// The constructor is private, so availability comes only from Available (null restriction) or
    /// Unavailable. IsAvailable therefore holds exactly when no restriction was given.
    /// </summary>
    private QualityAvailability(QualityRestriction? restriction) => Restriction = restriction;

    /// <summary>A choice that names what would bind it.</summary>
    public static QualityAvailability Unavailable(QualityRestriction restriction) => new(restriction);

    /// <summary>What restricts the choice, or null where nothing does.</summary>
    public QualityRestriction? Restriction { get; }

    /// <summary>True where nothing restricts the choice.</summary>
    public bool IsAvailable => Restriction is null;
}
