using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The desired shape of one stream.
/// </summary>
/// <remarks>
/// Under <see cref="TileMode.None"/>, <see cref="CaptureSize"/>, <see cref="TileByteRate"/> and
/// <see cref="LinkByteRate"/> keep their defaults and a frame is captured at <see cref="Size"/>.
/// </remarks>
/// <param name="Output">The monitor the sender captures.</param>
/// <param name="Generation">Generation of this configuration.</param>
/// <param name="Size">The frame geometry the sender writes and the viewer expects.</param>
/// <param name="Codec">The codec the sender encodes with and the viewer decodes with.</param>
/// <param name="Layout">The in-memory pixel layout of a captured frame.</param>
/// <param name="FrameRateCap">
/// The most captured frames a second the sender produces, or <see langword="null"/> for no cap.
/// </param>
/// <param name="BitRate">The target encoded bit rate, or <see langword="null"/>.</param>
/// <param name="FrameLimit">Bounds how many frames a single sender run sends.</param>
/// <param name="Tiles">How the sender splits each frame, <see cref="TileMode.None"/> to none.</param>
/// <param name="CaptureSize">The geometry captured at before downscaling to <paramref name="Size"/>.</param>
/// <param name="TileByteRate">The bytes per second each tile packet may carry.</param>
/// <param name="LinkByteRate">The bytes per second the whole set of tile packets may carry.</param>
/// <param name="LowLatency">Whether the stream favours latency.</param>
/// <param name="Refinement">The still-image refinement, or <see langword="null"/>.</param>
public sealed record StreamConfig(
	MonitorOutput Output,
	uint Generation,
	PixelSize Size,
	CodecKind Codec,
	PixelLayout Layout,
	FrameRate? FrameRateCap,
	BitRate? BitRate,
	uint FrameLimit,
	TileMode Tiles = TileMode.None,
	PixelSize CaptureSize = default,
	long TileByteRate = 0,
	long LinkByteRate = 0,
	bool LowLatency = true,
	StillRefinement? Refinement = null);
