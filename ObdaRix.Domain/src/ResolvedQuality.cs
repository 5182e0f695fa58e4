namespace ObdaRix.Domain;

/// <summary>
/// What the quality negotiation settled.
/// </summary>
public sealed record ResolvedQuality(
	QualityLevel Requested,
	QualityLevel? Effective,
	QualityAdjustment Adjustment,
	QualitySuggestion Suggestion,
	QualityLevel Recommended,
	QualityAvailability LosslessAvailability,
	QualityAvailability CompressedAvailability,
	QualityNote? LosslessNote)
{
	/// The availability for a level: the Lossless one for lossless levels, the
	/// Compressed one otherwise.
	public QualityAvailability Availability(QualityLevel level) =>
		QualityLevels.IsLossless(level) ? LosslessAvailability : CompressedAvailability;

	/// The Lossless note for lossless levels; null otherwise.
	public QualityNote? Note(QualityLevel level) =>
		QualityLevels.IsLossless(level) ? LosslessNote : null;

	/// <summary>
	/// True only for the Lowered arm; AwaitingSpeedTest and LimitedToCompressed also settle below
	/// the request in some sense but report false here, so callers needing the restriction reason
	/// must match Lowered and read Because.
	/// </summary>
	public bool IsLowered => Adjustment is QualityAdjustment.Lowered;
}
