/*
 * Immutable record of session token, account id and snapshot, plus optional email and name.
 */
namespace ObdaRix.Infrastructure.Account;

internal sealed record StoredSession(
    string SessionToken,
    string AccountId,
    string Snapshot,
    string? Email = null,
    string? Name = null);
