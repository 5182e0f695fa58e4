/*
 * Immutable record of snapshot claims whose trailing optional members default to null.
 */
using System.Text.Json;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// ProTrialEndsAt stays a raw JsonElement, so its JSON shape is not fixed as a date.
/// </summary>
internal sealed record SnapshotClaims(
    string AccountId,
    string State,
    DateTimeOffset? TrialEndsAt,
    DateTimeOffset? IssuedAt,
    string Environment,
    string Kid,
    string Platform,
    DateTimeOffset? LicensedAt = null,
    string? Tier = null,
    JsonElement? ProTrialEndsAt = null);
