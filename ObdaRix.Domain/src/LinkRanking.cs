namespace ObdaRix.Domain;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>The measured results of the links, and which of them failed.</summary>
/// <param name="Results">
/// One entry per kind that responded.
/// </param>
/// <param name="Panel">What the results were measured on, which fixes the budget for every result.</param>
/// <param name="Failed">
/// The monotonic instant of each link's last failure. Keeping the timestamp rather than a set
/// is what lets each link be forgiven on its own.
/// </param>
public sealed record PathMeasurements(
    IReadOnlyList<LinkMeasurement> Results,
    DisplayPanel Panel,
    IReadOnlyDictionary<LinkKind, MonotonicInstant> Failed)
{
    /// <summary>How long a failure keeps a link out of ranking.</summary>
    public static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(10);

    /// <summary>No measurements, which ranks every link by the user's list instead.</summary>
    public static readonly PathMeasurements None =
        new([], Panel: null, new Dictionary<LinkKind, MonotonicInstant>());

    /// <summary>The result for one kind, or <see langword="null"/> when it never answered.</summary>
    public LinkMeasurement? Result(LinkKind kind) => Results.FirstOrDefault(result => result.Link == kind);

    /// <summary>Whether the kind is recorded as failed.</summary>
    public bool HasFailed(LinkKind kind) => Failed.ContainsKey(kind);

    /// <summary>
    /// Keeps only the failures still inside <see cref="RetryInterval"/> whose kind one of the
    /// live sightings still carries; every other failure is forgiven.
    /// </summary>
    public PathMeasurements ForgivingFailures(
        IReadOnlyList<LinkInterface> sightings,
        MonotonicInstant now)
    {
        // A failure is forgiven once its interval has passed or no live sighting carries that
        // kind, so a link that disappears and comes back starts clean. With a failure at 100 s, it
        // is kept only while now is before 110 s.
        return this with
        {
            Failed = Failed
                .Where(entry => now < entry.Value + RetryInterval &&
                    sightings.Any(sighting => sighting.IsLive && sighting.Kind == entry.Key))
                .ToDictionary(entry => entry.Key, entry => entry.Value)
        };
    }

    /// <summary>
    /// The next instant at which a failed link becomes worth asking again.
    /// </summary>
    public MonotonicInstant? NextForgiveness =>
        Failed.Count == 0 ? null : Failed.Values.Min() + RetryInterval;

    /// <summary>
    /// The quality of a result against this measurement's own panel, or <see langword="null"/>
    /// when the kind never answered.
    /// </summary>
    public QualityLevel? Level(LinkKind kind)
    {
        LinkMeasurement? result = Result(kind);
        // The level is judged against this measurement's own panel, so results measured on
        // different panels are never compared here.
        return result is null ? null : QualityPolicy.RankingLevel(result, Panel);
    }

    /// <summary>
    /// The level a result earns for ranking, or <see langword="null"/> when there is no result
    /// or it may no longer be reused.
    /// </summary>
    internal QualityLevel? ReusableLevel(
        LinkKind kind,
        DateTimeOffset now,
        BitRate? negotiatedSpeed)
    {
        LinkMeasurement? result = Result(kind);
        // A result that exists but may not be reused counts the same as no result, so stale
        // measurements never influence the ranking.
        return result is null || !result.IsReusable(now, negotiatedSpeed)
            ? null
            : QualityPolicy.RankingLevel(result, Panel);
    }
}

/// <summary>
/// How measurements reorder the candidates the user's own list produces.
/// </summary>
/// <remarks>
/// Once something has been measured, the best level wins and the list only decides the order
/// of everything else. Failed kinds go last.
/// </remarks>
internal static class LinkRanking
{
    public static IReadOnlyList<LinkKind> Ordered(
        IReadOnlyList<LinkKind> kinds,
        PathMeasurements measured,
        LinkPreferences preferences)
    {
        // An explicit preference is the user's say-so, and a measurement is a one-second
        // opinion about a kind that was never asked for.
        if (!preferences.OrdersByMeasurement)
        {
            // The list is returned untouched, failed kinds included, so failures do not reorder a
            // list the user chose.
            return kinds;
        }

        // Failed kinds are left out before choosing a winner, so a failed link can never be
        // promoted, and then come last in their original relative order.
        return PromotingWinner(kinds.Where(kind => !measured.HasFailed(kind)).ToList(), measured)
            .Concat(kinds.Where(measured.HasFailed))
            .ToList();
    }

    /// <summary>
    /// Moves the best-measured kind ahead of the kinds it outranks.
    /// </summary>
    private static List<LinkKind> PromotingWinner(List<LinkKind> kinds, PathMeasurements measured)
    {
        var levels = kinds
            .Select(kind => (kind, level: measured.Level(kind)))
            .Where(entry => entry.level is not null)
            .Select(entry => (entry.kind, level: entry.level!.Value))
            .ToList();

        // Nothing measured leaves the list order exactly as it was.
        if (levels.Count == 0)
        {
            return kinds;
        }

        QualityLevel top = levels.Max(entry => entry.level);
        // Ties at the top go to the kind that comes first in the list, so the user's order settles
        // equal measurements.
        LinkKind winner = levels.First(entry => entry.level == top).kind;
        HashSet<LinkKind> outranked = levels
            .Where(entry => entry.level < top)
            .Select(entry => entry.kind)
            .ToHashSet();

        // The winner takes the earliest slot held by itself or by any kind it outranks, so it
        // never overtakes an unmeasured kind or an equal-level kind listed ahead of those slots.
        int winnerIndex = kinds.FindIndex(kind => kind == winner || outranked.Contains(kind));

        var reordered = kinds.Where(kind => kind != winner && !outranked.Contains(kind)).ToList();
        // The outranked kinds follow the winner in their list order; unmeasured and tied kinds
        // keep their places around them. With list A, B, C, where only C is best and A is worse,
        // the result is C, A, B.
        reordered.InsertRange(winnerIndex, kinds.Where(outranked.Contains).Prepend(winner));

        return reordered;
    }
}
