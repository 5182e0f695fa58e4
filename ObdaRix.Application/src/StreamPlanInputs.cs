using System.Collections.Generic;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What stream plan negotiation considers, bundled. Immutable; defaults let a
/// test build only what it cares about.
/// </summary>
internal sealed record StreamPlanInputs(
    DisplayFacts Display,
    EncoderCapabilities Encoders,
    bool FullColour,
    IReadOnlySet<CodecKind> FailedCodecs,
    EncoderPreference Preference = EncoderPreference.Automatic,
    BitRate? SustainedRate = null,
    bool TilesFailed = false,
    TileEncoderProbeAnswer TileProbe = null,
    IReadOnlyDictionary<ScaledEncodeProbe, ScaledEncodeCost> ScaleCosts = null,
    IReadOnlyList<PixelSize> MonitorSizes = null,
    FrameRateCap Cap = FrameRateCap.Sixty,
    BitRate? BitRateLimit = null,
    bool LowLatency = true,
    int RasterRung = 0);
