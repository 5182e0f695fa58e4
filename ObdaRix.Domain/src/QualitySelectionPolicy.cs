using System;
using System.Linq;

namespace ObdaRix.Domain;

/// <summary>
/// The Stream page's quality decision. Static and side-effect free: given the facts about the
/// user's choice, the current Recommendation and the session's evidence, answers what is
/// delivered and what is offered. Whether the link is confirmed is judged by
/// <see cref="QualityPolicy"/>; this decides the selection.
/// <para>Requires the facts not to be <c>null</c>.</para>
/// </summary>
public static class QualitySelectionPolicy
{
    /// <summary>
    /// Delivery and offer are judged differently: delivering lossless also needs a confirmed link,
    /// while offering needs only availability, so an unconfirmed lossless level can be offered but
    /// not delivered.
    /// </summary>
    public static ResolvedQuality Select(QualitySelectionFacts facts)
    {
        var lossless = LosslessAvailability(facts);
        var compressed = CompressedAvailability(facts);

        var requested = facts.Choice.RequestedLevel(facts.Recommendation);
        var target = Target(requested, facts.EncoderPreference,
            Deliverable(QualityLevel.Highest));
        // Falls back to the highest deliverable level at or below the request when nothing up to
        // the target is deliverable; stays null when not even that is, for example when the
        // display decodes nothing.
        var effective = Highest(target, Deliverable)
            ?? Highest(requested, Deliverable);
        // The offer ignores link confirmation, so it can name a level the Suggestion then
        // withholds because it is not yet deliverable.
        var offered = Pickable(facts.Recommendation, IsPickable);

        return new ResolvedQuality(
            Requested: requested,
            Effective: effective,
            Adjustment: Adjustment(requested, target, effective, Availability(target)),
            Suggestion: Suggestion(facts.Choice, offered, Deliverable(offered)),
            Recommended: offered,
            LosslessAvailability: lossless,
            CompressedAvailability: compressed,
            LosslessNote: lossless.IsAvailable && facts.Raw == RawQualification.ConfirmedBelowRawRate
                ? QualityNote.LinkMeasuredSlower : null);

        // Lossless is judged on the link's measurement as well; the compressed levels on the
        // display alone.
        QualityAvailability Availability(QualityLevel level) =>
            QualityLevels.IsLossless(level) ? lossless : compressed;

        bool Deliverable(QualityLevel level) =>
            Availability(level).IsAvailable
            && (QualityPolicy.IsConfirmed(facts.Raw) || !QualityLevels.IsLossless(level));

        bool IsPickable(QualityLevel level) => Availability(level).IsAvailable;
    }

    private static QualityAvailability LosslessAvailability(QualitySelectionFacts facts) =>
        !facts.DisplayDecodesRaw
            ? QualityAvailability.Unavailable(QualityRestriction.DisplayCannotDecode)
            : facts.Raw switch
            {
                RawQualification.MeasuredBelowRawRate =>
                    QualityAvailability.Unavailable(QualityRestriction.LinkTooSlowForLossless),
                RawQualification.FailedInSession =>
                    QualityAvailability.Unavailable(QualityRestriction.RawFailedInSession),
                RawQualification.FailedWithDisplay =>
                    QualityAvailability.Unavailable(QualityRestriction.RawFailedWithDisplay),
                _ => QualityAvailability.Available,
            };

    private static QualityAvailability CompressedAvailability(QualitySelectionFacts facts) =>
        facts.DisplayDecodesCompressedVideo
            ? QualityAvailability.Available
            : QualityAvailability.Unavailable(QualityRestriction.DisplayCannotDecode);

    // Automatic keeps the request; Lossless raises it to the highest level where that is
    // deliverable; any other preference caps it at High.
    private static QualityLevel Target(
        QualityLevel requested, EncoderPreference preference, bool losslessIsDeliverable) =>
        preference switch
        {
            EncoderPreference.Automatic => requested,
            EncoderPreference.Lossless => losslessIsDeliverable ? QualityLevel.Highest : requested,
            _ => QualityLevels.Min(requested, QualityLevel.High),
        };

    /// <summary>
    /// Relies on QualityLevels.All being in ascending order, so the last match is the highest;
    /// returns null when no level qualifies.
    /// </summary>
    private static QualityLevel? Highest(QualityLevel atMost, Func<QualityLevel, bool> isDeliverable) =>
        QualityLevels.All.Where(level => level <= atMost && isDeliverable(level))
            .Select(level => (QualityLevel?)level).LastOrDefault();

    // The highest available level the recommendation allows, else the lowest available one
    // above it, else the recommendation itself.
    private static QualityLevel Pickable(
        QualityLevel recommended, Func<QualityLevel, bool> isAvailable) =>
        Highest(recommended, isAvailable)
            ?? QualityLevels.All.Where(level => level > recommended && isAvailable(level))
                .FirstOrDefault(recommended);

    /// <summary>
    /// The order of checks matters: an unchanged or raised level is settled first, and a cap by the
    /// encoder preference wins over a restriction on the target.
    /// </summary>
    private static QualityAdjustment Adjustment(
        QualityLevel requested, QualityLevel target, QualityLevel? effective,
        QualityAvailability targetAvailability)
    {
        if (effective == requested)
        {
            return new QualityAdjustment.Unchanged();
        }

        if (effective > requested)
        {
            return new QualityAdjustment.RaisedForLossless();
        }

        if (target < requested && effective == target)
        {
            return new QualityAdjustment.LimitedToCompressed();
        }

        // The restriction reported is the target's, even when the effective level fell further for
        // another reason.
        if (targetAvailability.Restriction is { } restriction)
        {
            return new QualityAdjustment.Lowered(restriction);
        }

        // An available but unconfirmed lossless target is not lowered for good; it waits for the
        // link to be confirmed.
        return QualityLevels.IsLossless(target)
            ? new QualityAdjustment.AwaitingSpeedTest()
            : new QualityAdjustment.Unchanged();
    }

    private static QualitySuggestion? Suggestion(
        QualityChoice choice, QualityLevel recommended, bool isDeliverable)
    {
        // An automatic choice has no chosen level and never gets a suggestion, nor does a choice
        // already equal to the recommendation.
        var chosenIsSomethingElse = choice.ChosenLevel is { } chosen && chosen != recommended;
        return chosenIsSomethingElse && isDeliverable
            ? new QualitySuggestion.UseRecommended(recommended)
            : null;
    }
}
