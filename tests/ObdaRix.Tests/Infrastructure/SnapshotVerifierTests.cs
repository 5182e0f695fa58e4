using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Account;

namespace ObdaRix.Tests.Infrastructure;

public sealed class SnapshotVerifierTests
{
    private const string Claims =
        """{"accountId":"account-1","state":"licensed","trialEndsAt":null,"issuedAt":"2025-03-01T10:00:00Z","environment":"test","kid":"k1","platform":"windows","tier":"pro"}""";

    [Fact]
    public void ASnapshotSignedWithTheTrustedKeyVerifiesAndAWrongSignatureIsRefused()
    {
        using var key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var stranger = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Only key k1 is trusted, and only for the "test" environment.
        using var verifier = new SnapshotVerifier(new SnapshotTrust("test",
            new Dictionary<string, string> { ["k1"] = Convert.ToBase64String(key.ExportSubjectPublicKeyInfo()) }));

        var snapshot = verifier.Verify(Token(key, Claims), expectedAccountId: "account-1");

        Assert.Equal((EntitlementState.Licensed, LicenceTier.Pro), (snapshot?.State, snapshot?.Tier));
        Assert.Null(verifier.Verify(Token(stranger, Claims), expectedAccountId: "account-1"));
        // Replacing the last four signature characters must make an otherwise valid token fail.
        Assert.Null(verifier.Verify(Token(key, Claims)[..^4] + "AAAA", expectedAccountId: "account-1"));
        Assert.Null(verifier.Verify(Token(key, Claims), expectedAccountId: "account-2"));
        // A correctly signed snapshot for another environment is still refused.
        Assert.Null(verifier.Verify(new SignedEntitlement(Token(key, Claims.Replace("\"test\"", "\"production\"")))));
    }

    private static string Token(ECDsa key, string claims)
    {
        // The signed input is the base64url header and claims joined by a dot, taken as ASCII.
        var signed = Base64Url.EncodeToString("""{"alg":"ES256","kid":"k1"}"""u8) + "." + Base64Url.EncodeToString(Encoding.UTF8.GetBytes(claims));
        // SignData returns the fixed-length r‖s form by default, which is the form ES256 tokens
        // carry.
        return signed + "." + Base64Url.EncodeToString(key.SignData(Encoding.ASCII.GetBytes(signed), HashAlgorithmName.SHA256));
    }
}
