using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// The one-time values of a provider sign-in: state, nonce and PKCE verifier.
/// </summary>
internal static class SignInSecrets
{
    /// <summary>32 random bytes, base64url without padding: 43 characters, valid as a PKCE verifier.</summary>
    public static string Random() => Base64Url.EncodeToString(RandomNumberGenerator.GetBytes(32));

    /// <summary>The S256 code challenge of a verifier (RFC 7636 §4.2).</summary>
    public static string CodeChallenge(string verifier) =>
        Base64Url.EncodeToString(SHA256.HashData(Encoding.ASCII.GetBytes(verifier)));

    /// <summary>
    /// The nonce the provider is sent, as lowercase hex SHA-256 of the raw one; the raw nonce goes to the
    /// backend, which checks the token carries its digest.
    /// </summary>
    public static string NonceDigest(string rawNonce) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(rawNonce)));
}
