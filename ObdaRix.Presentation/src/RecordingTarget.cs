using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>ViewModel-facing target selection changes.</summary>
public sealed record RecordingTarget(
    MonitorArea? Monitor,
    IReadOnlyList<MonitorArea> Monitors,
    DesktopRect Area,
    nint? Window,
    RecordingSource Source);
