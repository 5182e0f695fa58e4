namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// What a provider's browser step hands back: the ID token, the raw nonce whose digest it carries,
/// and the name when the provider gave one (Apple does, once).
/// </summary>
internal sealed record ProviderAuthorization(string IdToken, string RawNonce, string? Name);
