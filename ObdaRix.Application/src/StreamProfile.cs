using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One rung of the quality ladder — a codec parameterised by its own settings —
/// and the single binding between a codec and its encoder.
/// Tile composition is described by an optional <see cref="TileLayerPlan"/>.
/// </summary>
internal sealed record StreamProfile(
  CodecKind Codec,
  PixelLayout Layout,
  PixelSize Size,
  PixelSize CaptureSize,
  FrameRate? FrameRateCap,
  BitRate? BitRate,
  TileLayerPlan? Layer = null,
  // Bytes per second the tile-expanded source delivers to this stream — the
  // figure the source would pass if it opened one stream per tile. Zero for any
  // profile that is not a projection's tile stream.
  long TileByteRate = 0, // Only a tile stream carries this figure set; every other profile leaves it zero.
  bool LowLatency = true,
  // Index on the quality ladder; profiles outside the ladder use the default 0.
  int Rung = 0,
  StillRefinement? Refinement = null)
{
  // Whether this stream runs the Tiles composite path, derived from the
  // compositor topology carried by `Layer`.
  public TileMode Tiles => Layer?.Mode ?? TileMode.None;
}
