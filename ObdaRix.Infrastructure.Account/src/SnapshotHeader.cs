/*
 * Immutable record pairing required Alg and Kid strings, compared by value.
 */
namespace ObdaRix.Infrastructure.Account;

internal sealed record SnapshotHeader(string Alg, string Kid);
