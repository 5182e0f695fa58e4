using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One question for the Sling peer's scaled-encode backend to answer before
/// a mirror adopts the reframe it stands for.
/// </summary>
/// <remarks>
/// <para>
/// Two answers leave this: <see cref="ScaledEncodeCost.Timed"/> with what
/// the scaled encoder measured and what scaling added to it, or
/// <see cref="ScaledEncodeCost.Failed"/>. An encoder that measures can still
/// have been too slow, so the Timed answer is decided by the caller against
/// its own budget.
/// </para>
/// <para>
/// Every dimension is passed and every dimension is measured. The decision
/// the probe backs is a decision about the whole reframe, the encode is the
/// dominant half of it, and a probe measuring one dimension of a decision
/// about another has almost no chance of being the same decision next frame.
/// </para>
/// <para>
/// <see cref="BitRate"/> is the one the encoder works at.
/// </para>
/// </remarks>
public sealed record ScaledEncodeProbe(
    CodecKind Codec,
    PixelSize Raster,
    PixelSize Source,
    BitRate BitRate,
    FrameRate? FrameRateCap);

/// <summary>
/// What the Sling's scaled-encode backend measured for a
/// <see cref="ScaledEncodeProbe"/>, or that it could not.
/// </summary>
/// <remarks>
/// <para>
/// Both numbers travel together because neither is the cost of scaling on
/// its own. An encoder that had never been measured at a raster is measured
/// at it for the first time when scaling is asked for, so that raster's
/// encode cost is paid there and the old stream never pays it. The Files
/// must see that, because a scaled tile whose raw encode would pass refuses
/// the probe: <see cref="Timed.Scaled"/> is over budget while
/// <see cref="Timed.Added"/> holds the difference to first light at the raster.
/// </para>
/// <para>
/// A Sling older than this cut cannot time the scaled encode. It serialises
/// <c>Timed</c> without either number, deserialization defaults them to
/// zero, and a timing of zero would reopen a raster it cannot time, so the
/// Files treats failed, undefendable and over-budget answers alike and pins
/// to natural swap rather than adopting a scale it never learnt to defend.
/// </para>
/// </remarks>
public abstract record ScaledEncodeCost
{
    /// <summary>
    /// The private constructor closes the hierarchy, so a cost is always either Timed or Failed and
    /// a switch over the two is exhaustive. Callers can treat anything that is not Timed as Failed
    /// without a default arm hiding a new case. Within Timed, Added is part of Scaled rather than
    /// extra to it. For example, Scaled of 12 ms with Added of 3 ms means the encoder it reframed
    /// accounted for 9 ms, and the caller's budget check should be made against the 12 ms. Both
    /// numbers being zero can also mean an older peer that sent no timing, so zero is not evidence
    /// of a cheap scale.
    /// </summary>
    private ScaledEncodeCost()
    {
    }

    /// <summary>
    /// Measured: the scaled encode's wall-time in total, and how much of it
    /// scaling added to the encoder it reframed.
    /// </summary>
    public sealed record Timed(TimeSpan Scaled, TimeSpan Added) : ScaledEncodeCost;

    /// <summary>
    /// Not measurable; the reason stays on the Sling with its log lines.
    /// Whether the failure is definitive decides whether the observation is
    /// worth keeping: re-asking a definitive link gets the same refusal,
    /// while anything else re-asks the Sling.
    /// </summary>
    public sealed record Failed(bool Definitive) : ScaledEncodeCost;
}
