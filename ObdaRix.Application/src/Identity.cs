using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>A refusal the user can act on, with how many attempts are left and when to retry.
/// Not an exception: these are outcomes of a normal flow rather than failures.</summary>
public sealed record SignInRefusal(
    SignInFailure Failure,
    int? AttemptsLeft = null,
    TimeSpan RetryAfter = default);

/// <summary>What a code request got back. A null refusal means the code was sent;
/// <paramref name="ResendAfter"/> is how long to wait before asking again.</summary>
public sealed record CodeRequestOutcome(SignInRefusal? Refusal, TimeSpan ResendAfter);

/// <summary>An account's email and optional display name.</summary>
public sealed record AccountIdentity(string Email, string? Name);

/// <summary>What an install knows about its own licence state: the entitlement state, the trial
/// end, when it was issued and licensed, the tier, the Pro trial end and the signed entitlement
/// behind it.</summary>
public sealed record EntitlementSnapshot(
    EntitlementState State,
    DateTimeOffset? TrialEndsAt,
    DateTimeOffset IssuedAt,
    DateTimeOffset? LicensedAt = null,
    LicenceTier Tier = LicenceTier.Standard,
    DateTimeOffset? ProTrialEndsAt = null,
    SignedEntitlement? Signed = null);

/// <summary>What a sign-in redemption resolved to: signed in with a snapshot, or refused.</summary>
public abstract record SignInOutcome
{
    /// <summary>
    /// The only constructor is private, so only the nested records can derive from this type; every
    /// outcome is therefore either SignedIn or Failed, and a switch over those two covers all
    /// cases.
    /// </summary>
    private SignInOutcome() { }

    /// <summary>
    /// IsNewAccount reports whether this redemption created the account rather than signing in to
    /// an existing one.
    /// </summary>
    public sealed record SignedIn(EntitlementSnapshot Snapshot, bool IsNewAccount) : SignInOutcome;

    /// <summary>
    /// The refusal carries the attempts left and retry time for the user to act on.
    /// </summary>
    public sealed record Failed(SignInRefusal Refusal) : SignInOutcome;
}
