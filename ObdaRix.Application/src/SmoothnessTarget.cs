using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The display one smoothness payload is measured on: which stream, where the
/// monitor sits in this machine's coordinates, and whether it is mirrored.
/// </summary>
internal sealed record SmoothnessTarget(
    SmoothnessStream Stream, MonitorBounds Screen, bool IsMirrored);
