#nullable enable
using System;
using System.Text.Json.Serialization;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Account;

// Google sign-in request.
// Nonce is nullable: clients that don't support the confirm flow omit it.
internal sealed record GoogleSignInRequest(string IdToken, string? Nonce, DeviceDescription Device);

// Backend says "OK, code sent; here are your timing rules".
internal sealed record CodeRequestedAnswer(int CodeTtlSeconds, int ResendAfterSeconds);

// Sign-in success: session token, account details and the entitlement snapshot.
internal sealed record SignInAnswer(string SessionToken, string AccountId, string Email, string Snapshot, bool IsNewAccount, string? Name = null);

// Fresh entitlement snapshot when asked to refresh.
internal sealed record EntitlementAnswer(string Snapshot);

// Payment link to open, whether the account is already licensed, and the current
// entitlement snapshot so the caller can update its cached state in one round-trip.
internal sealed record CheckoutLinkAnswer(string Url, bool AlreadyLicensed, string Snapshot);

// Billing-portal link.
internal sealed record ManageLinkAnswer(string Url);

// The backend's clock.
internal sealed record ServerTimeAnswer(DateTimeOffset ServerTime);

// Any non-2xx response with an explanation. Fields are nullable across the board because each endpoint
// only populates the ones it cares about.
internal sealed record ErrorAnswer(
    string? Error = null, int? RetryAfterSeconds = null, string? Reason = null, int? Limit = null, int? AttemptsLeft = null);

// Response from Google's OAuth token endpoint, only the id_token field is needed.
internal sealed record GoogleTokenAnswer([property: JsonPropertyName("id_token")] string? IdToken);
