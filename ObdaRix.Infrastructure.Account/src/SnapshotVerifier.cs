using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Checks an entitlement snapshot as the backend signed it: a compact JWS (header.claims.signature,
/// base64url) signed ES256 with one of the trusted keys, issued for this environment and platform and,
/// where the caller knows it, for the account that asked. Anything else is no snapshot at all.
/// </summary>
public sealed class SnapshotVerifier : IEntitlementVerifier, IDisposable
{
    private const string Algorithm = "ES256";
    private const string Platform = "windows";

    private readonly SnapshotTrust trust;
    private readonly Dictionary<string, ECDsa> keys;
    private readonly Lock gate = new();

    public SnapshotVerifier(SnapshotTrust trust)
    {
        this.trust = trust;
        keys = trust.Keys.ToDictionary(key => key.Key, key =>
        {
            var publicKey = ECDsa.Create();
            publicKey.ImportSubjectPublicKeyInfo(Convert.FromBase64String(key.Value), out _);
            return publicKey;
        });
    }

    /// <summary>The console record's entitlement, which names no account to compare with.</summary>
    public EntitlementSnapshot? Verify(SignedEntitlement signed) => Verify(signed.Token, expectedAccountId: null);

    public EntitlementSnapshot? Verify(string? token, string? expectedAccountId)
    {
        if (token?.Split('.') is not [var headerPart, var claimsPart, var signaturePart])
        {
            return null;
        }

        try
        {
            var header = JsonSerializer.Deserialize(Base64Url.DecodeFromChars(headerPart), AccountJsonContext.Default.SnapshotHeader);
            if (header is not { Alg: Algorithm } || !keys.TryGetValue(header.Kid, out var key))
            {
                return null;
            }

            // The signature covers the two encoded parts as they stand, joined by their dot.
            var signedPart = Encoding.ASCII.GetBytes(token[..(headerPart.Length + 1 + claimsPart.Length)]);
            var signature = Base64Url.DecodeFromChars(signaturePart);
            bool verified;
            lock (gate)
            {
                verified = key.VerifyData(signedPart, signature, HashAlgorithmName.SHA256);
            }

            if (!verified)
            {
                return null;
            }

            var claims = JsonSerializer.Deserialize(Base64Url.DecodeFromChars(claimsPart), AccountJsonContext.Default.SnapshotClaims);
            if (claims is null
                || claims.Kid != header.Kid
                || claims.Environment != trust.Environment
                || claims.Platform != Platform
                || (expectedAccountId is not null && claims.AccountId != expectedAccountId)
                || claims.IssuedAt is not { } issuedAt
                || !Enum.TryParse<EntitlementState>(claims.State, ignoreCase: true, out var state))
            {
                return null;
            }

            return new EntitlementSnapshot(
                state,
                claims.TrialEndsAt,
                issuedAt,
                claims.LicensedAt,
                Enum.TryParse<LicenceTier>(claims.Tier, ignoreCase: true, out var tier) ? tier : LicenceTier.Standard,
                ProTrialEnd(claims.ProTrialEndsAt),
                new SignedEntitlement(token));
        }
        catch (Exception failure) when (failure is FormatException or JsonException or CryptographicException)
        {
            return null;
        }
    }

    public void Dispose()
    {
        foreach (var key in keys.Values)
        {
            key.Dispose();
        }
    }

    /// <summary>The Pro trial's end when the claim holds a date; any other shape is no Pro trial.</summary>
    private static DateTimeOffset? ProTrialEnd(JsonElement? claim) =>
        claim is { ValueKind: JsonValueKind.String } element && element.TryGetDateTimeOffset(out var ends) ? ends : null;
}
