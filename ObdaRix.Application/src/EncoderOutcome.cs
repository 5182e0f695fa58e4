using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What building a card's encoding came to: the reason behind its tile layer and the video
/// codec it chose.
/// </summary>
public sealed record EncoderOutcome(
    TileLayerReason Reason,
    CodecKind VideoCodec)
{
    /// <summary>
    /// Whether the reason is one that withholds the BC7 tile pick.
    /// </summary>
    public bool LimitsBc7Pick => this.Reason
        is TileLayerReason.NotOffered
        or TileLayerReason.LinkTooSlow
        or TileLayerReason.ComputerTooSlow
        or TileLayerReason.FullNotCarried;
}
