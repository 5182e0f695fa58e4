using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The displays the engine presents, by wire data alone: the servers of a UDP reply
/// reachable from this computer's sockets on a link this computer is allowed to use, as seen on.
/// The address family is a fact about a route, not a property of a link, so where an address
/// might add a link this computer could not present to, the route decides.</summary>
internal static class PresenceRoutes
{
    /// <summary>
    /// A display's endpoint on an interface the snapshot does not know still counts, as a live
    /// unidentified link without IPv4, so it is reported rather than silently dropped.
    /// </summary>
    public static IReadOnlyList<LinkInterface> Sightings(DiscoveredDisplay display, LinkFactsSnapshot links) =>
        display.Endpoints
            .Select(endpoint => (Link: links.Interface(endpoint.Interface)
                    ?? new LinkInterface(endpoint.Interface, LinkKind.Unknown, IsLive: true),
                Address: endpoint.Address))
            .Where(seen => !IsIPv4(seen.Address) || AddressFamilyPolicy.AllowsIPv4(seen.Link.Kind))
            .Select(seen => seen.Link)
            .Distinct()
            .ToList();

    public static DisplayRoute RouteTo(DiscoveredDisplay display, LinkInterface link)
    {
        // Only endpoints seen on this interface are used, so the route never mixes addresses from
        // other links.
        var addresses = display.Endpoints.Where(endpoint => endpoint.Interface == link.Id)
            .Select(endpoint => endpoint.Address).ToList();
        return new DisplayRoute(link,
            IPv6: addresses.FirstOrDefault(address => !IsIPv4(address)),
            IPv4: AddressFamilyPolicy.AllowsIPv4(link.Kind) ? addresses.FirstOrDefault(IsIPv4) : null,
            display.IsTouchDisplay,
            display.OffersKeyboardMouse);
    }

    /// <summary>A datagram from this computer's IPv6 wildcard socket arrives as an IPv4 address
    /// mapped into IPv6 on a dual-stack socket: the transport's form, no wire datum.</summary>
    private static bool IsIPv4(System.Net.IPEndPoint address) => address.Address.IsIPv4MappedToIPv6;
}
