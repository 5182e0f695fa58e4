using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A display found on the network — announced by the display itself, so its name and device kind come
/// from the link it described, not from a preset or hostname guess.
/// </summary>
public sealed record DiscoveredDisplay(
    InstallationId Id,
    string Name,
    int? ProtocolVersion,
    string? DeviceKind,
    IReadOnlyList<DisplayEndpoint> Endpoints,
    bool IsIPv6Off = false,
    bool OffersKeyboardMouse = false)
{
    /// <summary>
    /// Any announced device kind marks a touch display; a display announcing none is never treated
    /// as touch.
    /// </summary>
    public bool IsTouchDisplay => DeviceKind is not null;
}
