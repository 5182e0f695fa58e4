using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The bags of injected parts a Workspace's collaborators read from, named once instead of repeated in every constructor.</summary>
public sealed record WorkspacePorts(
    IWindowHotKeys Keys,
    IWorkspaceWindows Windows,
    IAppLauncher Apps,
    Func<VirtualMonitorId, (InstallationId, string)?> DisplayOn,
    IErrorSound Sound,
    ISettingsStore Settings,
    IClock Clock,
    IAnalyticsRecorder Analytics,
    ILog Log);
