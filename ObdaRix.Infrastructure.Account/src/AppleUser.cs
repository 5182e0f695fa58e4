/*
 * Immutable record wrapping an optional name, which defaults to null.
 */
namespace ObdaRix.Infrastructure.Account;

internal sealed record AppleUser(AppleUserName? Name = null);
