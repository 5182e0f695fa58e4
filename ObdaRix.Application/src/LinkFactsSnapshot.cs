using System.Collections.Generic;
using System.Linq;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>A snapshot of the link interfaces and related link facts.</summary>
public sealed record LinkFactsSnapshot(
    IReadOnlyList<LinkInterface> Interfaces,
    BitRate? ThunderboltSpeed = null,
    string? IPv6OffAdapter = null)
{
    /// <summary>An empty snapshot (no interfaces).</summary>
    public static readonly LinkFactsSnapshot Empty = new([]);

    /// <summary>Looks up an interface by identity, or null.</summary>
    public LinkInterface? Interface(LinkInterfaceId id) => Interfaces.FirstOrDefault(link => link.Id == id);
}
