using System.Net;
using ObdaRix.Domain;
using DiscoveredDisplay = ObdaRix.Application.DiscoveredDisplay;
using DisplayEndpoint = ObdaRix.Application.DisplayEndpoint;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>Collects platform sightings into displays to send to the application.</summary>
internal static class DisplayAssembler
{
    /// <summary>
    /// Groups sightings by installation. Displays are ordered by name and then id, and endpoints
    /// follow the interface order, so the result does not depend on arrival order.
    /// </summary>
    public static IReadOnlyList<DiscoveredDisplay> Build(IEnumerable<ServiceSighting> sightings) =>
        [.. sightings
            .Where(sighting => sighting.Record.Installation is not null)
            .GroupBy(sighting => sighting.Record.Installation!.Value)
            .Select(Assemble)
            .OrderBy(display => display.Name, StringComparer.Ordinal)
            .ThenBy(display => display.Id.Value)];

    /// <summary>
    /// The name is the ordinally smallest decoded instance name, the protocol version the highest,
    /// and the device kind the first non-null one in group order; the flags are true if any
    /// sighting sets them.
    /// </summary>
    private static DiscoveredDisplay Assemble(IGrouping<InstallationId, ServiceSighting> group)
    {
        return new DiscoveredDisplay(
            group.Key,
            group.Select(sighting => InstanceNames.DisplayName(sighting.FullName)).Order(StringComparer.Ordinal).First(),
            group.Max(sighting => sighting.Record.ProtocolVersion),
            group.Select(sighting => sighting.Record.DeviceKind).FirstOrDefault(kind => kind is not null),
            [.. group.OrderBy(sighting => sighting.Interface).SelectMany(Endpoints).Distinct()],
            group.Any(sighting => sighting.Record.IsIPv6Off),
            group.Any(sighting => sighting.Record.OffersKeyboardMouse));
    }

    /// <summary>Whether this sighting carries any usable endpoint.</summary>
    public static bool HasEndpoint(ServiceSighting sighting) => Endpoints(sighting).Any();

    /// <summary>
    /// At most two endpoints per sighting, IPv6 first; a sighting with neither address yields none
    /// and counts as unusable.
    /// </summary>
    private static IEnumerable<DisplayEndpoint> Endpoints(ServiceSighting sighting)
    {
        var interfaceId = new LinkInterfaceId(InterfaceIds.Of(sighting.Interface));

        if (sighting.Ip6 is { } ip6)
        {
            // Only a link-local IPv6 address carries the interface as scope id; other addresses
            // get scope 0.
            var link = new IPAddress(ip6).IsIPv6LinkLocal;
            yield return new(interfaceId,
                new IPEndPoint(new IPAddress(ip6, link ? sighting.Interface : 0), sighting.Port));
        }

        if (sighting.Ip4 is { } ip4)
        {
            // IPv4 is given as an IPv4-mapped IPv6 address scoped to the interface, so every
            // endpoint is IPv6 and Distinct can compare them alike.
            yield return new(interfaceId,
                new IPEndPoint(new IPAddress(new IPAddress(ip4).MapToIPv6().GetAddressBytes(), sighting.Interface), sighting.Port));
        }
    }
}
