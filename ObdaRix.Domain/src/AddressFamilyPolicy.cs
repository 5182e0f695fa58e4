namespace ObdaRix.Domain;

/// <summary>
/// Whether a link of a given kind may carry IPv4.
///
/// Only Wi-Fi and Ethernet links carry IPv4; every other kind, including an unknown one, does not.
/// </summary>
public static class AddressFamilyPolicy
{
    /// <summary>True when the server may offer and the device may resolve IPv4 over a link of this kind.</summary>
    public static bool AllowsIPv4(LinkKind kind) => kind switch
    {
        LinkKind.Wifi or LinkKind.Ethernet => true,

        LinkKind.Unknown or LinkKind.DeviceCable or LinkKind.UsbNetwork or LinkKind.Thunderbolt => false,

        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
    };
}
