/*
 * Maps one adapter's interface type and PnP identity strings to a link kind, or returns null when
 * the adapter is not a link that gets reported. Classify checks in a fixed order. A Thunderbolt or
 * USB4 marker wins first. Only wired or Wi-Fi types go on from there. A wired Apple USB device
 * becomes UsbNetwork. Anything else must sit on a physical bus. ToLink wraps the kind with the
 * decimal index as its id, and counts the link as live when it is up and has link-local IPv6.
 */
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Windows adapter facts to the Application link kind.
/// </summary>
internal static class AdapterClassifier
{
    private const string AppleUsbVendor = @"USB\VID_05AC";

    private static readonly uint[] WiredTypes = [6 /*IF_TYPE_ETHERNET_CSMACD*/, 62 /*IF_TYPE_FASTETHER*/, 69 /*IF_TYPE_FASTETHER_FX*/, 117 /*IF_TYPE_GIGABITETHERNET*/];
    private const uint WifiType = 71 /*IF_TYPE_IEEE80211*/;

    // A Thunderbolt or USB4 network names its medium in its device identity strings.
    private static readonly string[] ThunderboltMarkers = ["USB4", "THUNDERBOLT"];

    /// <summary>Buses a physical adapter's PnP device is enumerated on.</summary>
    private static readonly string[] PhysicalBuses = ["PCI", "USB", "ACPI", "PCMCIA", "SD"];

    public static LinkKind? Classify(AdapterFacts adapter)
    {
        // This runs before the type check, so a marked adapter counts as Thunderbolt whatever its
        // IfType.
        if (IsThunderboltPeerNetwork(adapter)) return LinkKind.Thunderbolt;

        var wired = WiredTypes.Contains(adapter.IfType);
        if (!wired && adapter.IfType != WifiType)
            return null;

        // This is checked ahead of the bus test, and Wi-Fi never reaches it.
        if (wired && adapter.PnpInstanceId?.StartsWith(AppleUsbVendor, StringComparison.OrdinalIgnoreCase) is true)
            return LinkKind.UsbNetwork;

        if (!IsPhysicalDevice(adapter.PnpInstanceId)) return null;

        return wired ? LinkKind.Ethernet : LinkKind.Wifi;
    }

    public static LinkInterface? ToLink(AdapterFacts adapter)
        => Classify(adapter) is { } kind
            ? new LinkInterface(new LinkInterfaceId(InterfaceIds.Of(adapter.Index)), kind,
                adapter.IsUp && adapter.HasLinkLocalIPv6, false)
            : null;

    /// <summary>
    /// A null instance id becomes an empty string, which matches no marker.
    /// </summary>
    private static bool IsThunderboltPeerNetwork(AdapterFacts adapter)
        => adapter.HardwareIds.Append(adapter.PnpInstanceId ?? "").Any(id =>
                ThunderboltMarkers.Any(marker => id.Contains(marker, StringComparison.OrdinalIgnoreCase)));

    private static bool IsPhysicalDevice(string? instanceId)
    {
        // For "PCI\…" the boundary is 3 and the bus is "PCI". A null id, an id with no backslash,
        // or an id with a leading backslash gives false.
        var boundary = instanceId?.IndexOf('\\') ?? -1;
        return boundary > 0 && PhysicalBuses.Contains(instanceId![..boundary], StringComparer.OrdinalIgnoreCase);
    }
}
