using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A display's known state, as the console reads it back.
/// </summary>
public sealed record DisplayStatus(
    InstallationId Id,
    string Name,
    ComputerSessionStatus Session,
    DisplayRowStatus Row,
    ResolvedQuality Quality,
    SpeedTestState SpeedTest,
    EncoderOutcome? EncoderOutcome = null,
    DisplaySmoothness? Smoothness = null,
    PanelBrightness? Brightness = null,
    bool WifiStutters = false,
    DisplayDevice Device = DisplayDevice.Mac,
    DisplayAppVersion? Version = null,
    EncodingFacts? Encoding = null,
    DisplayTools Tools = DisplayTools.None,
    bool OffersCable = false,
    IPv6Off? IPv6Off = null);

/// <summary>The version a display reported for itself.</summary>
public sealed record DisplayAppVersion(string Version, long Build);

/// <summary>
/// What the console should say about a display's smoothness check.
/// </summary>
public sealed record DisplaySmoothness(
    SmoothnessCheckState State,
    bool CanCheck,
    SmoothnessShareState? Share = null);

/// <summary>
/// The pattern a display shows on its screen for a smoothness check run.
/// </summary>
public sealed record SmoothnessPattern(
    InstallationId Display,
    int Run,
    MonitorBounds Screen,
    int Raise);

/// <summary>
/// A display on the same network that has announced itself.<para />
/// <paramref name="Name"/> is that display's own name for itself.<para />
/// <paramref name="IsTouchDisplay"/> tells whether the panel reported itself as a touch display.
/// </summary>
public sealed record NearbyDisplay(
    InstallationId Id,
    string Name,
    bool IsTouchDisplay);
