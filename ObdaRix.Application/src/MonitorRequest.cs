using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>A monitor's details sent by the device where it is attached (value equality).</summary>
/// <param name="Display">The original installation the screen was used from.</param>
/// <param name="Identity">The screen's stable identity.</param>
/// <param name="PhysicalSize">The screen's physical size in millimetres, or <c>null</c> if not provided.</param>
/// <param name="Modes">The display modes the screen supports.</param>
public sealed record MonitorRequest(
    InstallationId Display,
    MonitorIdentity Identity,
    PhysicalSize? PhysicalSize,
    IReadOnlyList<MonitorMode> Modes);
