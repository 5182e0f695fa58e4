/*
 * Immutable records for pointer input: samples with a phase, an optional button, a position and a
 * time, grouped in one array.
 */
namespace ObdaRix.Wire;

public sealed record PointerSample
{
	public PointerSample(string Phase, string? Button, long X, long Y, long Time)
	{
		this.Phase = Phase;
		this.Button = Button;
		this.X = X;
		this.Y = Y;
		this.Time = Time;
	}
	public string Phase { get; init; }
	public string? Button { get; init; }
	public long X { get; init; }
	public long Y { get; init; }
	public long Time { get; init; }
}

public sealed record PointerEvents
{
	public PointerEvents(PointerSample[] Samples)
	{
		this.Samples = Samples;
	}
	/// <summary>
	/// Record equality compares this array by reference, not by the samples it holds.
	/// </summary>
	public PointerSample[] Samples { get; init; }
}
