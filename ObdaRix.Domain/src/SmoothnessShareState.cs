/*
 * Closed set of sharing states: the private constructor allows only the nested records, and
 * payload-free states are shared singletons.
 */
namespace ObdaRix.Domain;

public abstract record SmoothnessShareState
{
    public static readonly SmoothnessShareState Offer = new OfferState();

    public static readonly SmoothnessShareState Ready = new ReadyState();

    public static readonly SmoothnessShareState Shared = new SharedState();

    private SmoothnessShareState()
    {
    }

    public sealed record OfferState : SmoothnessShareState;

    public sealed record ReadyState : SmoothnessShareState;

    /// <summary>
    /// Carries its source, so each send needs its own instance.
    /// </summary>
    public sealed record Sending(SmoothnessShareSource Source) : SmoothnessShareState;

    public sealed record SharedState : SmoothnessShareState;

    public sealed record Failed(SmoothnessShareFailure Reason) : SmoothnessShareState;
}
