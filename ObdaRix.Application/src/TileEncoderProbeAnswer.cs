using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// What the Sling said when asked whether its bridge can also be its
/// encoder.
/// </summary>
/// <remarks>
/// Three answers, because <see cref="TileEncoderProbeAnswer.Transient"/> is
/// not <see cref="TileEncoderProbeAnswer.Unsupported"/> and the decider must
/// not conflate "no" with "not yet".
/// </remarks>
public abstract record TileEncoderProbeAnswer
{
    /// <summary>
    /// The private constructor means only the nested records can derive, so Measured, Unsupported
    /// and Transient are the complete set of answers. A switch over these three covers every case,
    /// and no other assembly can add a fourth answer that the decider would quietly fold into "no"
    /// or "not yet".
    /// </summary>
    private TileEncoderProbeAnswer()
    {
    }

    /// <summary>Encodes here. Carries what the probe measured.</summary>
    public sealed record Measured(TileEncoderFigures Figures) : TileEncoderProbeAnswer;

    /// <summary>
    /// The peer stated definitively that it cannot: the primary is a
    /// full-frame GDI mirror, so its bridge's producer is the
    /// <c>BridgeProducerUnavailable</c> adapter and no probe can pass, ever.
    /// Answered promptly, so the Sling falls back to its own encoder in
    /// seconds rather than holding the link on a Hello that can never turn
    /// green (ADR 0039); the Files caches the observation against the link's
    /// negotiated result and the offered tile codec and answers a later
    /// same-pairing link without forwarding, so it proves to itself once.
    /// </summary>
    public sealed record Unsupported : TileEncoderProbeAnswer;

    /// <summary>
    /// The peer is alive and could not prove it here, and nothing stated
    /// deserves the cache. It never seeds it: a definitive "no" is the
    /// <see cref="Unsupported"/> answer, so a probe that lost the race, hit
    /// a shutdown, or timed out caches nothing and costs one forwarded Hello
    /// next time.
    /// </summary>
    public sealed record Transient : TileEncoderProbeAnswer;
}
