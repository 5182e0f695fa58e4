namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// The Windows adapter facts a link is classified from, one record per
/// interface: the numeric identity, the IANA interface type, link state,
/// IPv6 presence, the PnP device identity strings, speed and its name.
/// </summary>
public sealed record AdapterFacts(
    uint Index,
    uint IfType,
    bool IsUp,
    bool HasIPv6,
    bool HasLinkLocalIPv6,
    string? PnpInstanceId,
    IReadOnlyList<string> HardwareIds,
    long SpeedBitsPerSecond,
    string Name);
