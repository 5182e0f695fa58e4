using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaRix.Domain;

/// <summary>
/// The decisions made from what this computer can see — which interface to dial, whether
/// the link in use should move, and why no link can be had.
///
/// Sightings are filtered to those that can carry the connection, ordered by the user's
/// preferences and, where asked for, by what has been measured. A path whose measurement
/// failed is not moved onto unless it is the class the user explicitly chose.
/// </summary>
public static class LinkChoicePolicy
{
    /// <summary>
    /// How long a peer that was already seen before another interface appeared waits for
    /// the network to do a lap of the preference order it cannot influence. Without a
    /// wait, a cable that was plugged in earlier wins on a bare "seen" fact, and an
    /// instrument that resumed long after would rank the cable above the very preference
    /// it was told to honour. A peer discovered after the network appeared is given that
    /// network, however the preference is set.
    /// </summary>
    public static readonly TimeSpan PreferredNetworkSettle = TimeSpan.FromSeconds(2);

    /// <summary>
    /// How a pulled cable is answered. A device cable moves the connection onto the
    /// network; any other cable ends the connection while keeping the display.
    /// </summary>
    public static PulledCableResponse ResponseToPulled(LinkKind cable) =>
        cable == LinkKind.DeviceCable
            ? PulledCableResponse.MoveOntoNetwork
            : PulledCableResponse.EndKeepingDisplay;

    /// <summary>
    /// Where the connection should be dialled now, if anywhere.
    ///
    /// The priority is what you set it to. Set to 'Automatic' it is cable, then Thunderbolt,
    /// then USB network; set to 'Thunderbolt' the cable is never dialled for data, and with
    /// USB network on top of that the computers meet over the network only once no
    /// Thunderbolt connection is to be had.
    /// </summary>
    public static LinkChoice Choose(
        LinkChoiceFacts facts,
        LinkPreferences preferences,
        MonotonicInstant now)
    {
        // Candidates are already filtered and ranked, so the first one is the best on offer; an
        // empty list means unavailable.
        var chosen = Candidates(facts, preferences).FirstOrDefault();

        if (chosen is null)
            return new LinkChoice.Unavailable(Unavailability(facts, preferences));

        // Only a cable waits. A network candidate is dialled at once, and a cable is dialled once
        // the settle time since the peer was first seen has passed.
        if (chosen.IsCable
            && PreferredNetworkArrivalDeadline(facts, preferences, now) is { } deadline)
        {
            // Another interface may still turn up and be ranked above the cable, and the
            // settle time is enough for it to.
            return new LinkChoice.Wait(deadline);
        }

        // Either nothing better can still arrive, or the best candidate is not a cable.
        return new LinkChoice.Dial(chosen);
    }

    /// <summary>
    /// Whether the link now in use has gone wrong, and what to do about that.
    ///
    /// A current interface that is no longer permitted is replaced by the first other
    /// candidate, or left. Otherwise the review either follows the stated preference or,
    /// when ordering by measurement, moves onto a candidate that measured above the live
    /// level, asks for an unmeasured candidate to be measured, or stays.
    /// </summary>
    public static LinkReview Review(
        LinkKind current,
        QualityLevel? level,
        LinkChoiceFacts facts,
        LinkPreferences preferences,
        DateTimeOffset now)
    {
        var measured = facts.Measurements;
        var chosen = PreferredLinkClasses.LinkKind(preferences.PreferredClass);

        // The explicitly chosen class stays a candidate even after its measurement failed; every
        // other kind with a failed measurement is dropped, so neither a replacement nor an
        // improvement can land on it.
        var others = Candidates(facts, preferences).Where(
            candidate => candidate.Kind != current
                         && (candidate.Kind == chosen || !measured.HasFailed(candidate.Kind)))
            .ToList();

        // When the interface in use is no longer permitted, the link moves to the next
        // candidate, or is left when there is none.
        if (!preferences.Permits(current)
            && (current is not LinkKind.Unknown || !preferences.PermitsUnidentifiedBridge))
        {
            // The first other candidate in ranked order is taken, regardless of the live level or
            // measurements.
            var substitute = others.FirstOrDefault();
            return substitute is null
                ? new LinkReview.Leave()
                : new LinkReview.Move(substitute);
        }

        // Without measurement ordering, reusable levels are still consulted, but only to decide
        // between the cable and Thunderbolt.
        if (!preferences.OrdersByMeasurement)
            return ReviewByPreference(
                current,
                level,
                others,
                preferences,
                kind => measured.ReusableLevel(kind, now, facts.ThunderboltSpeed));

        // With no live level there is nothing to compare a candidate against, so the link stays.
        if (level is { } live)
        {
            // The first candidate, in ranked order, whose reusable level is worth moving
            // onto from the live one.
            if (others.FirstOrDefault(candidate => measured.ReusableLevel(candidate.Kind, now, facts.ThunderboltSpeed) is { } reused
                                                   && MovesOnto(candidate.Kind, reused, live)) is { } improvement)
                return new LinkReview.Move(improvement);

            // A candidate with no reusable level is measured, except at the Floor, where
            // only a device cable is worth measuring.
            if (others.FirstOrDefault(candidate => measured.ReusableLevel(candidate.Kind, now, facts.ThunderboltSpeed) is null
                                                   && (live < QualityLevel.Low || candidate.Kind is LinkKind.DeviceCable)) is { } toMeasure)
                return new LinkReview.Measure(toMeasure);

            // Every candidate either measured at or below the live level, or is not worth
            // measuring at the Floor.
            return new LinkReview.Stay();
        }

        // Reached only when ordering by measurement and no live level is known.
        return new LinkReview.Stay();
    }

    /// <summary>
    /// The kind both computers are to use now: the lower of the two instruments' choices.
    /// Whether a computer can use a cable directly is something each end knows only about
    /// itself, and either one using one is taken as the agreement to use it.
    /// </summary>
    public static LinkKind AgreedKind(LinkKind local, LinkKind peer) =>
        LinkKinds.Min(local, peer);

    /// <summary>
    /// Whether a cable is among the interfaces the computer may communicate over now.
    /// </summary>
    public static bool ReachesOverCable(LinkChoiceFacts facts, LinkPreferences preferences) =>
        Candidates(facts, preferences).Any(candidate => candidate.IsCable);

    /// <summary>
    /// Whether networking over an interface that is not a cable between two computers is
    /// permitted and possible, whatever the preference order says about which to prefer
    /// when both are on offer.
    /// </summary>
    public static bool ReachesOverNetwork(LinkChoiceFacts facts, LinkPreferences preferences) =>
        Candidates(facts, preferences).Any(candidate => !candidate.IsCable);

    /// <summary>
    /// Whether a computer-to-computer cable is live while the preference order rules it out.
    /// Where the order is 'Automatic' the cable is a candidate like any other and this is
    /// never what stops it.
    /// </summary>
    public static bool KeepsLiveCableOut(LinkChoiceFacts facts, LinkPreferences preferences)
    {
        // Only a setting that excludes computer-to-computer cables can keep a live one out.
        if (!PreferredLinkClasses.ExcludesCablesBetweenComputers(preferences.PreferredClass))
            return false;

        // The cable is looked for under the Automatic class so that the setting under test cannot
        // hide it; only the class changes, the rest of the preferences still apply.
        var allowed = Candidates(facts, preferences with { PreferredClass = PreferredLinkClass.Automatic });
        return allowed.Any(candidate => candidate.IsCableBetweenComputers);
    }

    /// <summary>
    /// The interfaces the environment permits the computer to communicate over now, in
    /// ranked order: one sighting per kind, the first seen of that kind.
    /// </summary>
    public static IReadOnlyList<LinkInterface> Candidates(
        LinkChoiceFacts facts,
        LinkPreferences preferences)
    {
        var measured = facts.Measurements;

        // Dead sightings and USB network sightings shadowed by a usable Thunderbolt one are
        // removed before ranking, so neither can ever be chosen.
        var usable = facts.Sightings
            .Where(IsCandidate)
            .Where(sighting => !IsHeldBackForThunderbolt(facts, sighting))
            .ToList();

        // A set of kinds, so each kind is ranked once however many sightings share it.
        var kinds = usable.Select(sighting => sighting.Kind).ToHashSet();

        // First matches the first usable sighting of each kind in sighting order; it cannot throw,
        // because every kind in the set came from the usable list.
        return Ranked(kinds, measured, preferences)
            .Select(kind => usable.First(sighting => sighting.Kind == kind))
            .ToList();
    }

    /// <summary>
    /// Whether a sighting names something that can carry the connection — which interfaces
    /// are allowed is the preferences' business, and taken as NOW: a sighting that has
    /// since disappeared is not an interface, and must not be chosen merely because it was
    /// seen. A sighting the kinds cannot identify counts only when it is an unidentified
    /// bridge.
    /// </summary>
    public static bool IsCandidate(LinkInterface sighting) =>
        sighting.IsLive
        && (LinkKinds.IsPositivelyIdentified(sighting.Kind) || sighting.IsUnidentifiedBridge);

    /// <summary>
    /// Whether a USB network sighting is withheld from the order because a usable
    /// Thunderbolt sighting is present whose measurement has not failed.
    /// </summary>
    public static bool IsHeldBackForThunderbolt(LinkChoiceFacts facts, LinkInterface sighting) =>
        sighting.Kind == LinkKind.UsbNetwork
        && !facts.Measurements.HasFailed(LinkKind.Thunderbolt)
        && facts.Sightings.Any(other => IsCandidate(other) && other.Kind == LinkKind.Thunderbolt);

    /// <summary>
    /// Whether a measured level is worth moving onto: above the level now, or at it when
    /// the candidate is a device cable.
    /// </summary>
    private static bool MovesOnto(LinkKind kind, QualityLevel measured, QualityLevel level) =>
        measured > level
        || measured == level && kind == LinkKind.DeviceCable;

    /// <summary>
    /// The review that ranks nothing by measurement: the kind the setting named is moved
    /// onto whenever it is on offer, and between the cable and Thunderbolt in whichever
    /// order was asked for.
    /// </summary>
    private static LinkReview ReviewByPreference(
        LinkKind current,
        QualityLevel? level,
        List<LinkInterface> others,
        LinkPreferences preferences,
        Func<LinkKind, QualityLevel?> reusable)
    {
        // What the setting named is met whenever it is on offer: there is nothing to judge
        // about it, which is why its kind is never among the things there is left to
        // measure.
        if (PreferredLinkClasses.LinkKind(preferences.PreferredClass) is { } chosen
            && others.FirstOrDefault(other => other.Kind == chosen) is { } preferred)
            return new LinkReview.Move(preferred);

        // The other two physical kinds, in whichever order was asked for.
        if (others.FirstOrDefault(other => other.Kind is LinkKind.DeviceCable or LinkKind.Thunderbolt)
            is not { Kind: var kind } candidate
            || !Precedes(kind, current, preferences.CandidateOrder))
            return new LinkReview.Stay();

        // A candidate with no reusable level is measured rather than moved onto blindly.
        if (reusable(kind) is not { } reused)
            return new LinkReview.Measure(candidate);

        // A candidate measured below the live level is not worth moving to.
        return reused < level.GetValueOrDefault()
            ? new LinkReview.Stay()
            : new LinkReview.Move(candidate);
    }

    /// <summary>
    /// The kinds on offer in the order of preference, ranked further by what has been
    /// measured.
    /// </summary>
    private static IReadOnlyList<LinkKind> Ranked(
        HashSet<LinkKind> kinds,
        PathMeasurements measured,
        LinkPreferences preferences)
    {
        // Unidentified bridges come last, and only when they are permitted.
        var ranking = preferences.PermitsUnidentifiedBridge
            ? preferences.CandidateOrder.Append(LinkKind.Unknown)
            : preferences.CandidateOrder;

        // Only kinds actually on offer are passed on, in preference order, with unidentified
        // bridges appended last when permitted.
        return LinkRanking.Ordered(ranking.Where(kinds.Contains).ToList(), measured, preferences);
    }

    /// <summary>
    /// Until what instant a cable may not yet be dialled because a preferred network
    /// interface may still arrive. Once the peer has been seen for as long as the settle
    /// time, there is no waiting any more.
    /// </summary>
    private static MonotonicInstant? PreferredNetworkArrivalDeadline(
        LinkChoiceFacts facts,
        LinkPreferences preferences,
        MonotonicInstant now)
    {
        // No wait when there is no preferred class, when it is itself a cable, when the
        // preferences forbid it, or when the peer's first sighting is unknown.
        if (PreferredLinkClasses.LinkKind(preferences.PreferredClass) is not { } preferred
            || LinkKinds.IsCable(preferred)
            || !preferences.Permits(preferred)
            || facts.SeenSince is not { } seenSince)
            return null;

        // With the peer seen at 10.0 s, the deadline is 12.0 s; at 11.5 s the answer is Wait(12.0
        // s), at 12.0 s or later it is Dial.
        var deadline = seenSince + PreferredNetworkSettle;
        return now < deadline ? deadline : null;
    }

    private static bool Precedes(LinkKind first, LinkKind kind, IReadOnlyList<LinkKind> order)
    {
        // Copied to a list so that IndexOf is available on any read-only order.
        List<LinkKind> ranked = [.. order];
        var firstIndex = ranked.IndexOf(first);
        var kindIndex = ranked.IndexOf(kind);
        // A first kind missing from the order never precedes; a second kind missing is preceded by
        // any listed kind. With order [Cable, Thunderbolt], Thunderbolt precedes Unknown (index 1
        // against -1) but Unknown precedes nothing.
        return firstIndex >= 0 && (kindIndex < 0 || firstIndex < kindIndex);
    }

    private static LinkUnavailability Unavailability(
        LinkChoiceFacts facts,
        LinkPreferences preferences)
    {
        var excludesComputerCables = PreferredLinkClasses.ExcludesCablesBetweenComputers(preferences.PreferredClass);

        // Computer-to-computer cables the setting rules out are ignored, as are device cables no
        // longer live, so a pulled device cable alone reads as the peer not being seen.
        var saw = facts.Sightings
            .Where(sighting => excludesComputerCables is false
                               || sighting.IsCableBetweenComputers is false)
            .Where(sighting => sighting.Kind is not LinkKind.DeviceCable
                               || sighting.IsLive)
            .ToList();

        // The reasons are checked from most to least specific: nothing seen, then a computer cable
        // seen but unusable, then an identified interface the mode forbids, and otherwise nothing
        // that could be identified.
        return saw.Count is 0
            ? LinkUnavailability.PeerNotSeen
            : saw.Any(sighting => sighting.IsCableBetweenComputers) ? LinkUnavailability.CableNotUsable
            : saw.Any(sighting => LinkKinds.IsPositivelyIdentified(sighting.Kind))
                ? LinkUnavailability.NetworkModeNotAllowed
            : LinkUnavailability.NoIdentifiedInterface;
    }
}

/// <summary>Identifies a link interface. How a platform names one is its own business and showing it to the user is an adapter's.</summary>
public readonly record struct LinkInterfaceId(string Value);

/// <summary>
/// What a single sighting of a link interface can decide on.
/// </summary>
public sealed record LinkInterface(
    LinkInterfaceId Id,
    LinkKind Kind,
    bool IsLive = true,
    bool IsUnidentifiedBridge = false)
{
    /// <summary>
    /// Whether this interface is a cable — the kind is one, or what was seen is known to
    /// be a bridge even though this instrument cannot be sure which kind of it.
    /// </summary>
    public bool IsCable => LinkKinds.IsCable(Kind) || IsUnidentifiedBridge;

    /// <summary>
    /// Whether this interface is a cable between two computers. An unidentified bridge
    /// counts as one.
    /// </summary>
    public bool IsCableBetweenComputers => LinkKinds.IsCableBetweenComputers(Kind) || IsUnidentifiedBridge;
}

/// <summary>
/// Everything that can be learned about how to reach a peer — what is seen, and what
/// has been measured. Computers mix and match as many interface kinds as the OS
/// exposes, so the choice reads the whole picture rather than any single kind.
/// </summary>
public sealed record LinkChoiceFacts(
    IReadOnlyList<LinkInterface> Sightings,
    MonotonicInstant? SeenSince = null,
    PathMeasurements? Measured = null,
    BitRate? ThunderboltSpeed = null)
{
    public PathMeasurements Measurements => Measured ?? PathMeasurements.None;
}
