/*
 * Maps each QualityLevel to its localized name and description from a TextCatalog, and builds the
 * quality notices by formatting a level's name into further catalog entries. Name and Description
 * are the shared building blocks: every notice that takes a level passes Name(level), and
 * MeasuredSlower passes both. Nothing is cached, so every call reads the catalog again.
 */
using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// Quality strings: the four levels by name and by description, and the notices about a connection or encoder that
/// can't keep up with the chosen level.
/// </summary>
public sealed class QualityText(TextCatalog text)
{
    /// <summary>
    /// Catalog key for the word for the computer, filled into the High description only.
    /// </summary>
    private const string WindowsNoun = "common.computerWindows";

    public string Title => text.Get("quality.title");

    /// <summary>
    /// Any level other than Low, Medium or High falls through to the highest name, including an
    /// out-of-range enum value. A new enum member would therefore read as highest until it gets its
    /// own arm, and Description below behaves the same way.
    /// </summary>
    public string Name(QualityLevel level) => level switch
    {
        QualityLevel.Low => text.Get("quality.low"),
        QualityLevel.Medium => text.Get("quality.medium"),
        QualityLevel.High => text.Get("quality.high"),
        _ => text.Get("quality.highest"),
    };

    public string Description(QualityLevel level) => level switch
    {
        QualityLevel.Low => text.Get("quality.lowDescription"),
        QualityLevel.Medium => text.Get("quality.mediumDescription"),
        QualityLevel.High => text.Format("quality.highDescription", text.Get(WindowsNoun)),
        _ => text.Get("quality.highestDescription"),
    };

    public string Named(QualityLevel level) => text.Format("quality.named", Name(level));
    public string LinkTooSlow(QualityLevel level) => text.Format("quality.linkTooSlow", Name(level));
    public string FailedInSession(QualityLevel level) => text.Format("quality.failedInSession", Name(level));
    public string FailedWithDisplay(QualityLevel level, string displayName) => text.Format("quality.failedWithDisplay", Name(level), displayName);
    public string NoNetworkMode(string displayName) => text.Format("notice.noNetworkMode", displayName);
    /// <summary>
    /// Passes the level's description before its name, so the entry's first placeholder is the
    /// description. For High, that description already carries the computer noun.
    /// </summary>
    public string MeasuredSlower(QualityLevel level) => text.Format("quality.measuredSlower", Description(level), Name(level));
    public string LimitedByEncoder(QualityLevel level) => text.Format("win.quality.limitedByEncoder", Name(level));
    public string Recommended(QualityLevel level) => text.Format("quality.recommendedFor", Name(level));
    public string CanHandle(QualityLevel level) => text.Format("quality.canHandle", Name(level));
    public string SwitchTo(QualityLevel level) => text.Format("quality.switchTo", Name(level));
    public string UseRecommended => text.Get("quality.useRecommended");
    public string ConnectionGotSlower => text.Get("notice.slower");
    public string WifiStutters => text.Get("speedTest.airDrop");
}
