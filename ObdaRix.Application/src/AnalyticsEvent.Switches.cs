using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One anonymous telemetry event. Every property is an enum-backed value or a flag, so an instance
/// cannot hold a process name, a window title, a file path, a workspace name or a file id.
/// </summary>
public abstract partial record AnalyticsEvent
{
#if false // declared in AnalyticsEvent.Pro.cs
    /// <summary>
    /// Nested sealed records close the set of events: only types declared here derive from
    /// AnalyticsEvent, so a switch over them can cover every case.
    /// </summary>
    public sealed record WindowShortcutSwitched(WindowShortcutRow Row, bool IsOn) : AnalyticsEvent;
#endif

    public sealed record WindowShortcutModifiersChanged(
        WindowShortcutRow Row,
        ShortcutModifiers Modifiers) : AnalyticsEvent;

    /// <summary>
    /// Windows is a bucket rather than an exact count, so a saved workspace cannot be told apart by
    /// its precise window total.
    /// </summary>
    public sealed record WorkspaceSaved(WindowCountBucket Windows, bool Replaced) : AnalyticsEvent;

    public sealed record WorkspaceOpened(WorkspaceOutcome Outcome, WindowCountBucket Windows) : AnalyticsEvent;

    public sealed record SleepsAndWakesDisplaysSwitched(bool IsOn) : AnalyticsEvent;

    public sealed record SignInScreenSwitched(bool IsOn) : AnalyticsEvent;

    public sealed record KeyboardMouseSwitched(bool IsOn) : AnalyticsEvent;

    /// <summary>
    /// Only the cause is recorded, never which display slept.
    /// </summary>
    public sealed record DisplaySleepRequested(DisplaySleepCause Cause) : AnalyticsEvent;

#if false // declared in AnalyticsEvent.DesktopControl.cs
    public sealed record DisplayWakeFinished(DisplayWakeOutcome Outcome) : AnalyticsEvent;
#endif
}
