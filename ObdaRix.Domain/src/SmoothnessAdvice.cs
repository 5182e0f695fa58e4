namespace ObdaRix.Domain;

/// <summary> How the last outgoing picture held up against what was asked
/// for. </summary>
public enum SmoothnessVerdict
{
    Smooth,
    MostlySmooth,
    Choppy,
}

/// <summary> What the last picture was judged to need. </summary>
public enum SmoothnessAdvice
{
    HighestQuality,
    LowerQuality,
    StandardColour,
    PreferThunderbolt,
    PreferredConnection,
}

/// <summary>
/// The cable's state as it bears on the advice given.
/// </summary>
public enum SmoothnessCable
{
    NotPreferred,
    OtherConnectionPreferred,
    Unavailable,
}

/// <summary>
/// Reasons a measurement could not be judged, separate from a verdict.
/// </summary>
public enum SmoothnessInterruption
{
    PictureLost,
    StreamChanged,
    PatternNotShown,
    Mirrored,
    NothingMeasured,
}

public enum SmoothnessShareSource { Ask, Button }

/// <summary>
/// Why a share of the result did not go through.
/// </summary>
public enum SmoothnessShareFailure { Offline, Unavailable, Refused }

/// <summary> Which number fell short. </summary>
public enum SmoothnessShortfall { FrameRate, Dropped, Latency }
