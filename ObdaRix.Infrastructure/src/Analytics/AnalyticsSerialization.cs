/*
 * Immutable records describing one analytics batch: installation, platform and version fields plus
 * its events.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRix.Infrastructure.Analytics;

/// <summary>
/// Batch envelope of analytics events.
/// </summary>
internal sealed record RelayedBatch(
    string InstallationId,
    string Platform,
    string AppVersion,
    IReadOnlyList<RelayedEvent> Events);

/// <summary>
/// Event name with parameter values of any type, possibly null.
/// </summary>
internal sealed record RelayedEvent(
    string Name,
    IReadOnlyDictionary<string, object?> Params);
