/*
 * Records for the email-code and Apple sign-in request bodies; verifying a code and signing in
 * with Apple also carry the device description.
 */
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

internal sealed record EmailCodeRequest(string Email);

internal sealed record EmailVerifyRequest(string Email, string Code, DeviceDescription Device);

/// <summary>
/// Name may be null; the identity token and nonce may not.
/// </summary>
internal sealed record AppleSignInRequest(
    string IdentityToken,
    string Nonce,
    string? Name,
    DeviceDescription Device);
