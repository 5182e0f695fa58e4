using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>One native pen sample: screen position plus the pen's physical pose and state.</summary>
public sealed record PenUpdate(
    double X,
    double Y,
    PenState State,
    PenPose Pose,
    MonotonicInstant? Time = null);
