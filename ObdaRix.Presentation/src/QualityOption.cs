/*
 * Holds one image-quality level's fixed labels and the flags that describe how it stands, each
 * flag settable by the owner through Set. Choose does not act by itself: it hands the level to the
 * callback the owner supplied, so the owner decides what choosing means and sets IsChoosing and
 * IsSelected in response.
 */
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>One image-quality level the member can choose, with how it stands: recommended, enabled, unavailable, limited,
/// selected, or being chosen.</summary>
public sealed class QualityOption : Observable
{
    private readonly Action<QualityLevel> choose;
    private string description = "";
    private bool isRecommended;
    /// <summary>
    /// Enabled is the only flag that starts true; every other flag starts false until the owner
    /// sets it.
    /// </summary>
    private bool isEnabled = true;
    private bool isUnavailable;
    private bool isLimited;
    private bool isSelected;
    private bool isChoosing;

    public QualityOption(QualityLevel level, string name, string recommendedTag, string groupName, Action<QualityLevel> choose)
    {
        Level = level;
        Name = name;
        RecommendedTag = recommendedTag;
        GroupName = groupName;
        this.choose = choose;
    }

    public QualityLevel Level { get; }
    public string Name { get; }

    public string Description { get => description; set => Set(ref description, value); }

    public string RecommendedTag { get; }
    public string GroupName { get; }
    public bool IsRecommended { get => isRecommended; set => Set(ref isRecommended, value); }
    public bool IsEnabled { get => isEnabled; set => Set(ref isEnabled, value); }
    public bool IsUnavailable { get => isUnavailable; set => Set(ref isUnavailable, value); }
    public bool IsLimited { get => isLimited; set => Set(ref isLimited, value); }
    public bool IsSelected { get => isSelected; set => Set(ref isSelected, value); }
    public bool IsChoosing { get => isChoosing; set => Set(ref isChoosing, value); }

    /// <summary>
    /// Passes only Level to the callback; none of the flags is read here, so the callback gets the
    /// level whatever they say.
    /// </summary>
    public void Choose() => choose(Level);
}
