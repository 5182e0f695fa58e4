namespace ObdaRix.Domain;

/// <summary>
/// A finished smoothness check: its identity (what a share refers to), its answer, and the
/// setup it was measured on.
/// </summary>
public sealed record FinishedSmoothness(Guid Id, SmoothnessResult Result, SmoothnessSetup Setup);

/// <summary>
/// What the streaming PC's own conditions add to a smoothness measurement: the display it
/// streamed to, the measured rate of the link it used (none when measured over another link),
/// whether a tile layer was running, and the encoder's shareable name.
/// </summary>
public sealed record SmoothnessSetup(SharedDisplay Display, BitRate? LinkRate, bool Layered, string? Encoder);

/// <summary>What a shared smoothness result tells about the display: nothing that names a person.</summary>
public sealed record SharedDisplay(
    DisplayDevice Device,
    string? ModelFamily,
    string? ModelIdentifier,
    string? SystemVersion,
    string? AppVersion,
    DisplayPanel? Panel);
