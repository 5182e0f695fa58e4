using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What a host needs besides radios and codecs: its own name, a way to say
/// something to the person, and answers about things outside the session.
/// </summary>
internal sealed record SessionHooks(
    Func<ComputerIdentity> Computer,
    Action<SessionReport> Report,
    Action<KnownDisplay> Remembered,
    Func<InstallationId, int> OtherConnectedDisplays,
    Action<LinkKind> LinkFailed,
    ComputerSound Sound,
    ComputerCamera Camera,
    SmartPower Power,
    TextFocusTracker TextFocus,
    Action<InstallationId, StreamReadout> Readout,
    TileEncoderProbeRunner TileProbe,
    GraphicsCards GraphicsCards,
    Func<IReadOnlyList<DiscoveredDisplay>> Discovered,
    Func<InstallationId, string> PathSummary,
    ComputerDesktop Desktop,
    ComputerFiles Files,
    IReadOnlyList<string> Offers,
    Func<bool> ShowsSecureScreens,
    bool InHost);
