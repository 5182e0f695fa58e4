using System.Text.Json.Serialization;

namespace ObdaRix.Infrastructure.Account;

[JsonSourceGenerationOptions(
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    RespectNullableAnnotations = true,
    RespectRequiredConstructorParameters = true,
    NumberHandling = JsonNumberHandling.Strict)]

// Outgoing request bodies
[JsonSerializable(typeof(EmailCodeRequest))]
[JsonSerializable(typeof(EmailVerifyRequest))]
[JsonSerializable(typeof(AppleSignInRequest))]
[JsonSerializable(typeof(GoogleSignInRequest))]

// Incoming response bodies
[JsonSerializable(typeof(CodeRequestedAnswer))]
[JsonSerializable(typeof(SignInAnswer))]
[JsonSerializable(typeof(EntitlementAnswer))]
[JsonSerializable(typeof(CheckoutLinkAnswer))]
[JsonSerializable(typeof(ManageLinkAnswer))]
[JsonSerializable(typeof(ServerTimeAnswer))]
[JsonSerializable(typeof(ErrorAnswer))]
[JsonSerializable(typeof(GoogleTokenAnswer))]
[JsonSerializable(typeof(AppleUser))]

// Snapshot envelope
[JsonSerializable(typeof(SnapshotHeader))]
[JsonSerializable(typeof(SnapshotClaims))]

[JsonSerializable(typeof(StoredSession))]

[JsonSerializable(typeof(SmoothnessSharePayload))]
internal sealed partial class AccountJsonContext : JsonSerializerContext;
