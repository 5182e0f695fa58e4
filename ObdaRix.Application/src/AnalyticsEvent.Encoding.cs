/*
 * Declares sealed records nested in AnalyticsEvent and derived from it, one per kind of event;
 * settings-change records carry the newly chosen setting.
 */
using System.Text;

using ObdaRix.Domain;

namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent
{
	public sealed record Bc7Planned(TileMode Mode, TileLayerReason Reason, QualityLevel Level, Bc7DisplayClass DisplayClass) : AnalyticsEvent;

	public sealed record Bc7EncodeFailed : AnalyticsEvent;

	/// <summary>
	/// Session totals are reported as share, count and rate buckets, not as raw figures.
	/// </summary>
	public sealed record Bc7SessionSummary(
			ShareBucket OverlayTime,
			FrameCountBucket Settles,
			LinkSpeedBucket TileRate,
			ShareBucket SkippedVideo,
			FrameCountBucket Failures) : AnalyticsEvent;

	public sealed record EncoderChanged(EncoderPreference Encoder) : AnalyticsEvent;

	public sealed record LogVerbosityChanged(LogVerbosity Verbosity) : AnalyticsEvent;

	public sealed record FrameRateCapChanged(FrameRateCap Cap) : AnalyticsEvent;

	/// <summary>
	/// Only whether the limit is automatic is recorded, not the limit itself.
	/// </summary>
	public sealed record BitRateLimitChanged(bool IsAutomatic) : AnalyticsEvent;

	public sealed partial record LowLatencyChanged(bool IsOn) : AnalyticsEvent;
}
