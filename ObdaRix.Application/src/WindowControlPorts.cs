namespace ObdaRix.Application;

/// <summary>The collaborators <see cref="WindowController"/> coordinates: the OS edges plus
/// the application's <see cref="ISettingsStore"/>, <see cref="IClock"/>, and <see cref="IAnalyticsRecorder"/> ports.</summary>
/// <param name="Keys">OS hot-key registration for the window actions.</param>
/// <param name="Windows">Foreground-window reads and moves.</param>
/// <param name="Monitors">Display enumeration and the original-DPI return move.</param>
/// <param name="Sound">The error sound.</param>
/// <param name="Settings">Identity of the original installation.</param>
/// <param name="Clock">Retry timing.</param>
/// <param name="Analytics">Workspace analytics report sink.</param>
/// <param name="Log">Diagnostic log sink.</param>
public sealed record WindowControlPorts(
    IWindowHotKeys Keys,
    IForegroundWindows Windows,
    IMonitorAreas Monitors,
    IErrorSound Sound,
    ISettingsStore Settings,
    IClock Clock,
    IAnalyticsRecorder Analytics,
    ILog Log);
