/*
 * Gathers the app's text sections behind one object. The constructor wraps a single ITextSource in
 * one TextCatalog and hands that same catalog to each section, so they all read through the same
 * source. Callers such as StatusLines reach the sections through these get-only properties.
 */
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Every message a person can read, unified in one object.</summary>
public sealed class Words
{
    public Words(ITextSource source)
    {
        // Catalog must be assigned first: each section below is built from it, and if it were set
        // later they would receive null.
        Catalog = new TextCatalog(source);
        Status = new StatusText(Catalog);
        Quality = new QualityText(Catalog);
        Account = new AccountText(Catalog);
        Settings = new SettingsText(Catalog);
        Shell = new ShellText(Catalog);
        Onboarding = new OnboardingText(Catalog);
        Smoothness = new SmoothnessText(Catalog);
        Statistics = new StatisticsText(Catalog);
        About = new AboutText(Catalog);
        Toolbox = new ToolboxText(Catalog);
        Screenshots = new ScreenshotsText(Catalog);
        ProTour = new ProTourText(Catalog);
        ProMenu = new ProMenuText(Catalog);
        Transfers = new TransfersText(Catalog);
        ReviewPrompt = new ReviewPromptText(Catalog);
    }

    /// <summary>
    /// Callers also use the catalog directly, for instance Pair to join two phrases and
    /// Milliseconds to format a latency.
    /// </summary>
    public TextCatalog Catalog { get; }
    public StatusText Status { get; }
    public QualityText Quality { get; }
    public AccountText Account { get; }
    public SettingsText Settings { get; }
    public ShellText Shell { get; }
    public OnboardingText Onboarding { get; }
    public SmoothnessText Smoothness { get; }
    public StatisticsText Statistics { get; }
    public AboutText About { get; }
    public ToolboxText Toolbox { get; }
    public ScreenshotsText Screenshots { get; }
    public ProTourText ProTour { get; }
    public ProMenuText ProMenu { get; }
    public TransfersText Transfers { get; }
    public ReviewPromptText ReviewPrompt { get; }
}
