namespace ObdaRix.Domain;

/// <summary>
/// What the negotiation did to the quality the person asked for.
/// </summary>
public abstract record QualityAdjustment
{
	/// <summary>
	/// The private constructor keeps every subtype nested here, so a switch over the five nested
	/// records covers every QualityAdjustment and a new arm must be added in this file.
	/// </summary>
	private QualityAdjustment() { } // exactly the arms below

	/// What was asked for.
	public sealed record Unchanged : QualityAdjustment;

	/// What is settled lower than what was asked for.
	public sealed record Lowered(QualityRestriction Because) : QualityAdjustment;

	/// No measurement yet: the speed test has not finished.
	public sealed record AwaitingSpeedTest : QualityAdjustment;

	/// Lossless was asked for, and what the person gets is raised for it.
	public sealed record RaisedForLossless : QualityAdjustment;

	/// Lossless was asked for, and what the person gets is limited to Compressed.
	public sealed record LimitedToCompressed : QualityAdjustment;
}
