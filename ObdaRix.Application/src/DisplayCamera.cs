using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The camera a display session results from, its settings, and whether it is turned off on the display.
///
/// Display is which display the result belongs to — the camera's session is whoever
/// it is following, which on an in-place recording is not the display the result should be
/// judged against.
/// </summary>
public sealed record DisplayCamera(InstallationId Display, CameraFact Fact, bool IsTurnedOffOnDisplay);
