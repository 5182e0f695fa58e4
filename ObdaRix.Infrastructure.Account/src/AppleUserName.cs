/*
 * Immutable record of optional first and last names, both defaulting to null.
 */
namespace ObdaRix.Infrastructure.Account;

internal sealed record AppleUserName(string? FirstName = null, string? LastName = null);
