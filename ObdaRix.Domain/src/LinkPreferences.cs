namespace ObdaRix.Domain;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// What the user asked the selection for, which narrows what it may return.
/// </summary>
/// <param name="PrefersThunderbolt">
/// Whether Thunderbolt leads the standard order.
/// </param>
/// <param name="AllowsNetworkMode">
/// Whether a positively identified link that is not a cable may carry the content at all.
/// <c>false</c> leaves only cables in the result.
/// </param>
/// <param name="PreferredClass">
/// The class of link the user has named, tried ahead of the standard order.
/// </param>
public sealed record LinkPreferences(
    bool PrefersThunderbolt,
    bool AllowsNetworkMode,
    PreferredLinkClass PreferredClass = PreferredLinkClass.Automatic)
{
    /// <summary>The order used when nothing has been measured and no local route has been named.</summary>
    public static readonly LinkPreferences Standard = new(true, true);

    /// <summary>The kinds to try, best first, dropping what these preferences rule out.</summary>
    /// <remarks>
    /// The named kind, if any, goes to the front; every other kind keeps its place in the
    /// standard order.
    /// </remarks>
    public IReadOnlyList<LinkKind> CandidateOrder
    {
        get
        {
            // Without Thunderbolt preferred, Thunderbolt and USB networking fall behind Wi-Fi
            // rather than leading, so this flag changes more than the first slot.
            LinkKind[] standard = PrefersThunderbolt
                ? [LinkKind.Thunderbolt, LinkKind.DeviceCable, LinkKind.Ethernet, LinkKind.UsbNetwork, LinkKind.Wifi]
                : [LinkKind.DeviceCable, LinkKind.Ethernet, LinkKind.Wifi, LinkKind.Thunderbolt, LinkKind.UsbNetwork];

            LinkKind? named = PreferredLinkClasses.LinkKind(PreferredClass);

            // When no class is named the standard order stands; otherwise the named kind is lifted
            // out and put first, so it appears exactly once and the rest keep their relative
            // order.
            IEnumerable<LinkKind> order = named is not { } first
                ? standard
                : standard.Where(kind => kind != first).Prepend(first);

            // Filtering runs after the named kind is moved forward, so a named kind the
            // preferences do not permit is still dropped rather than forced in.
            bool excludesComputerCables = PreferredLinkClasses.ExcludesCablesBetweenComputers(PreferredClass);

            // The result is materialised so callers get a stable array, and an empty one when
            // every kind is ruled out.
            return order
                .Where(kind => Permits(kind)
                    && !(excludesComputerCables && LinkKinds.IsCableBetweenComputers(kind)))
                .ToArray();
        }
    }

    /// <summary>Whether this set of preferences allows the given kind to be a candidate at all.</summary>
    public bool Permits(LinkKind kind)
        => LinkKinds.IsCable(kind)
            || (AllowsNetworkMode && LinkKinds.IsPositivelyIdentified(kind));

    /// <summary>
    /// Whether a sighting whose kind could not be worked out is worth probing at all.
    /// </summary>
    /// <remarks>
    /// An unnamed link could be a cable between two computers, which some preferred classes
    /// rule out.
    /// </remarks>
    internal bool PermitsUnidentifiedBridge => !PreferredLinkClasses.ExcludesCablesBetweenComputers(PreferredClass);

    /// <summary>
    /// Whether automatic selection orders by the measurement rather than by the fixed list.
    /// </summary>
    /// <remarks>
    /// Only when Thunderbolt is preferred and no class has been named, so that a measurement
    /// never outranks a link the user asked for.
    /// </remarks>
    internal bool OrdersByMeasurement => PrefersThunderbolt && PreferredClass == PreferredLinkClass.Automatic;
}
