using ObdaRix.Domain;

namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent
{
    public sealed partial record AfterCaptureChanged : AnalyticsEvent;

    /// <summary>
    /// Whether the carried shortcut has keys — never the keys themselves.
    /// </summary>
    public sealed record CaptureShortcutChanged(bool HasKeys) : AnalyticsEvent;
}
