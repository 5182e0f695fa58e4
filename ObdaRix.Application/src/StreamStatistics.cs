namespace ObdaRix.Application;

/// <summary>
/// A snapshot of a sender's counters and percentiles over a rolling <see cref="Window"/>.
/// </summary>
/// <param name="WireBusy">Frames dropped waiting on the wire.</param>
/// <param name="EncoderBusy">Frames the encoder declined while busy.</param>
public sealed record StreamStatistics(
	long FramesCaptured,
	long FramesSent,
	long FramesReplaced,
	long WireBusy,
	long EncoderBusy,
	long BytesSent,
	TimeSpan Window,

	TimeSpan CaptureToSendMedian,
	TimeSpan CaptureToSendPercentile95,

	TimeSpan ConvertMedian,
	TimeSpan ConvertPercentile95,

	TimeSpan EncodeMedian,
	TimeSpan EncodePercentile95,

	long TileUpdates = 0,
	long TileBytes = 0,
	TimeSpan TileLayerTime = default,
	long TileSettles = 0,

	long VideoSkipped = 0,

	long FramesLostToLink = 0,

	long FramesSkippedByEncoder = 0)
{
	/// <summary>
	/// The number of encodes the pipeline keeps in flight.
	/// </summary>
	public const int EncodesInFlight = 3;
}
