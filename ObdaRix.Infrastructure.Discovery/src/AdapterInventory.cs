using System.Buffers.Binary;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace ObdaRix.Infrastructure.Discovery;

#if false // declared in AdapterFacts.cs
/// One adapter's raw identity and metadata, with no classification applied yet.
internal record AdapterFacts(
    uint Index,
    uint InterfaceType,
    bool IsUp,
    bool HasIPv6,
    bool HasIPv6LinkLocal,
    string? PnpInstanceId,
    IReadOnlyList<string> HardwareComponents,
    long SpeedBitsPerSecond,
    string Name);
#endif

/// Reads the machine's adapters so `WindowsLinkFacts` and the prefix
/// lookup probe use the same enumeration.
internal static class AdapterInventory
{
    public static IReadOnlyList<AdapterFacts> Read()
    {
        // The list is materialized here so callers get a fixed snapshot rather than a lazy query
        // that re-enumerates adapters.
        List<AdapterFacts> result = [];
        result.AddRange(NetworkInterface.GetAllNetworkInterfaces()
            .Select(Describe)
            .OfType<AdapterFacts>());
        return result;
    }

    private static AdapterFacts? Describe(NetworkInterface adapter)
    {
        IPInterfaceProperties properties = adapter.GetIPProperties();
        bool hasIPv6 = adapter.Supports(NetworkInterfaceComponent.IPv6);
        // TB4 is addressed over IPv6 alone, so IPv6 properties are the
        // authority on its kernel index rather than IPv4.
        uint? index = Index(adapter, properties, hasIPv6);
        // An adapter with neither IPv6 nor IPv4 has no kernel index and is dropped, so it never
        // appears in the inventory.
        if (index is not { } present)
        {
            return null;
        }

        // A missing instance ID leaves the hardware list empty instead of failing the whole read.
        string? instanceId = DeviceLookup.InstanceId(adapter.Id);
        return new AdapterFacts(
            present,
            (uint)adapter.NetworkInterfaceType,
            adapter.OperationalStatus == OperationalStatus.Up,
            hasIPv6,
            properties.UnicastAddresses.Any(static address => address.Address.IsIPv6LinkLocal),
            instanceId,
            instanceId is { } instance ? DeviceLookup.HardwareIds(instance) : [],
            adapter.Speed,
            adapter.Name);
    }

    /// All IPv4 (address, prefixLength) pairs for the adapter at the given
    /// kernel index. A TB4-class adapter has none and yields an empty list.
    public static IReadOnlyList<IPv4Subnet> IPv4Subnets(uint index)
    {
        List<IPv4Subnet> result = [];
        // Adapters are enumerated again rather than cached, so the result reflects addresses at
        // call time; the index is resolved with the same rule as Describe so both agree.
        result.AddRange(NetworkInterface.GetAllNetworkInterfaces()
            .Select(adapter => (Adapter: adapter, Properties: adapter.GetIPProperties()))
            .Where(seen => Index(seen.Adapter, seen.Properties, seen.Adapter.Supports(NetworkInterfaceComponent.IPv6)) == index)
            .SelectMany(static seen => seen.Properties.UnicastAddresses)
            .Where(static unicast => unicast.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(static unicast => IPv4Subnet.Of(unicast.Address.GetAddressBytes(), unicast.PrefixLength)));
        return result;
    }

    /// <summary>
    /// IPv6 wins whenever supported; IPv4 is only the fallback, and null means neither stack is
    /// bound.
    /// </summary>
    private static uint? Index(NetworkInterface adapter, IPInterfaceProperties properties, bool hasIPv6)
    {
        if (!hasIPv6)
        {
            return adapter.Supports(NetworkInterfaceComponent.IPv4)
                ? (uint)properties.GetIPv4Properties().Index
                : null;
        }
        return (uint)properties.GetIPv6Properties().Index;
    }
}

/// An IPv4 address and prefix length, used to recognize this computer's side
/// of the peer-to-peer link.
internal readonly record struct IPv4Subnet(uint Address, int PrefixLength)
{
    public static IPv4Subnet Of(byte[] address, int prefixLength) =>
        new(BinaryPrimitives.ReadUInt32BigEndian(address), prefixLength);

    /// <summary>
    /// Non-IPv4 byte arrays are rejected by length before reading, so IPv6 addresses never match.
    /// </summary>
    public bool Contains(byte[] address) =>
        address.Length == 4 &&
        ((BinaryPrimitives.ReadUInt32BigEndian(address) ^ Address) & Mask) == 0;

    /// <summary>
    /// Prefix 0 or below gives mask 0 and matches everything; shifting by 32 is avoided because C#
    /// masks the count, e.g. prefix 24 gives 0xFFFFFF00 and values above 32 clamp to 32.
    /// </summary>
    private uint Mask => PrefixLength <= 0 ? 0 : uint.MaxValue << (32 - Math.Min(PrefixLength, 32));
}
