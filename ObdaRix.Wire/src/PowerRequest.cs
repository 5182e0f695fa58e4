/*
 * Record carrying an optional cause with a power request; Cause may be null.
 */
namespace ObdaRix.Wire;

public sealed record PowerRequest
{
	public PowerRequest(string? Cause)
	{
		this.Cause = Cause;
	}

	public string? Cause { get; init; }
}
