namespace ObdaRix.Domain;

/// <summary>
/// Proof that this sign-in may use a obdarix.
/// </summary>
/// <remarks>
/// Carries the signed token as it was received.
/// </remarks>
public sealed record SignedEntitlement(string Token)
{
    /// <summary>Longest token a console record accepts.</summary>
    public const int MaxTokenLength = 4096;
}
