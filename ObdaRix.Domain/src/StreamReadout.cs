using System.Diagnostics.CodeAnalysis;

namespace ObdaRix.Domain;

/// <summary>
/// What a viewer is told about the picture it is watching: the delivery health of the stream.
///
/// It is liveness and performance only, and deliberately nothing else: a picture's delivered
/// size is owned by its delivery, not by this readout.
/// </summary>
/// <param name="Codec">The codec serving this stream.</param>
/// <param name="HasTileLayer">
/// Whether the serving coding is a tiered identity. Deliberately separate from
/// <see cref="Codec"/>: the codec and the tiered shape are two facts a single codec value would conflate.
/// </param>
/// <param name="FrameRate">The frame cadence.</param>
/// <param name="DroppedPerSecond">
/// How many of this interval's images were dropped before the wire, as a real <c>0</c> distinct
/// from <c>null</c>. <c>null</c> means delivery has not been observed at all: it is an absence,
/// never the claim that nothing was dropped.
/// </param>
/// <param name="Latency">
/// The round-trip time. <c>null</c> while no sample has been seen, or once the last one is
/// older than <see cref="LatencyLifetime"/>.
/// </param>
/// <param name="BitRate">An informational estimate of the coded picture rate.</param>
public sealed record StreamReadout(
    CodecKind Codec,
    bool HasTileLayer,
    FrameRate FrameRate,
    int? DroppedPerSecond = null,
    System.TimeSpan? Latency = null,
    BitRate? BitRate = null)
{
    /// <summary>
    /// How long a round-trip sample drives the health colors: a lull on screen is not a
    /// minutes-old measurement to act on.
    /// </summary>
    public static readonly System.TimeSpan LatencyLifetime = System.TimeSpan.FromSeconds(10);

    /// <summary>
    /// The "still" threshold, as a <b>rate in frames per second</b>: still is below five frames
    /// per second, and <see cref="IsMoving"/> is its one home.
    /// </summary>
    public const int StillBelowFramesPerSecond = 5;

    /// <summary>
    /// Whether a <b>delta</b> of pictures accumulated over a measured span reads as motion — the
    /// one home of that comparison, rather than each consumer carrying a copy of the threshold.
    /// Pictures over a zero-length span read as unbounded motion; consumers guard their own
    /// reset before reaching here.
    /// </summary>
    public static bool IsMoving(long newPictures, System.TimeSpan span) =>
        System.Math.Max(newPictures, 0L) / span.TotalSeconds >= StillBelowFramesPerSecond;
}
