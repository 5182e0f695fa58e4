using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The account backend: the session, its verified entitlement, and the pages it opens.</summary>
public interface IAccountBackend
{
    bool IsSignedIn { get; }

    /// <summary>The last verified snapshot, kept with the session.</summary>
    EntitlementSnapshot? CachedSnapshot { get; }

    AccountIdentity? Identity { get; }

    Task<CodeRequestOutcome> RequestCodeAsync(string email, CancellationToken cancellation);
    Task<SignInOutcome> VerifyCodeAsync(string email, string code, CancellationToken cancellation);
    Task<SignInOutcome> SignInWithProviderAsync(SignInMethod provider, Action browserAnswered, CancellationToken cancellation);
    Task<EntitlementRefresh> RefreshAsync(EntitlementRequest request, CancellationToken cancellation);
    Task<CheckoutOutcome> OpenCheckoutAsync(CheckoutProduct product, CancellationToken cancellation);
    Task<ManageOutcome> OpenManagePageAsync(CancellationToken cancellation);
    void SignOut();
}

/// <summary>Checks a signed entitlement; null when it does not verify.</summary>
public interface IEntitlementVerifier
{
    EntitlementSnapshot? Verify(SignedEntitlement signed);
}

/// <summary>Where an account stands, as its signed entitlement says.</summary>
public enum EntitlementState
{
    Trial,
    Licensed,
    Expired,
}

/// <summary>How the entitlement is asked for: the backend's recent answer, or a fresh one.</summary>
public enum EntitlementRequest
{
    Fetch,
    Forced,
}

/// <summary>What a checkout sells.</summary>
public enum CheckoutProduct
{
    Licence,
    WindowsPro,
}
