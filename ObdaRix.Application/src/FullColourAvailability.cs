namespace ObdaRix.Application;

/// <summary>
/// Which levels may offer full colour. Where a tile layer is blocked, the variant
/// carries the reason.
/// </summary>
public abstract record FullColourAvailability
{
	/// <summary>
	/// The private constructor keeps the four nested records as the only variants, so the switch in
	/// Evaluate covers every case and callers can match on them exhaustively.
	/// </summary>
	FullColourAvailability()
	{
	}

	/// <summary>Whether full colour is offered on any level.</summary>
	public bool IsEnabled => this is not Unavailable;

	/// <summary>The answer from what is known of the levels and the tile layer.</summary>
	///
	/// <param name="highestCarriesBgra">
	/// Whether the highest level carries the presentable BGRA format.
	/// </param>
	///
	/// <param name="layerBlock">
	/// Why the tile layer is blocked, or <see langword="null"/>.
	/// </param>
	public static FullColourAvailability Evaluate(bool highestCarriesBgra, TileLayerReason? layerBlock) =>
		(layerBlock, highestCarriesBgra) switch
		{
			(TileLayerReason reason, true) => new HighestOnly(reason),
			(TileLayerReason reason, false) => new Unavailable(reason),
			(null, true) => new EveryLevel(),
			(null, false) => new BelowHighest()
		};

	/// <summary>Full colour on every level.</summary>
	public sealed record EveryLevel : FullColourAvailability;

	/// <summary>Full colour on the levels below the highest.</summary>
	public sealed record BelowHighest : FullColourAvailability;

	/// <summary>Full colour on the highest level only, the tile layer being blocked.</summary>
	public sealed record HighestOnly(TileLayerReason Reason) : FullColourAvailability;

	/// <summary>No full colour, the tile layer being blocked.</summary>
	public sealed record Unavailable(TileLayerReason Reason) : FullColourAvailability;
}
