using System.Security.Cryptography;
using System.Text;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

// Diagnostics for discovery, kept apart from the protocol code in this project. The events logged
// are the browse's outcomes (started or failed), the set of live interfaces, and the services seen,
// resolved, found unusable or gone.
//
// One rule keeps the log readable: where the same fact is reported again and again, the line
// appears once, and repeats are suppressed until the fact changes or the service is forgotten.

/// <summary>Logs raw platform results for diagnosing discovery, with repeated ones suppressed.</summary>
internal sealed class DiscoveryLog
{
    private const string Category = "discovery";

    private readonly ILog log;
    private readonly Lock gate = new();
    /// <summary>
    /// Remembered so that later lines about a service, including failures that carry only its full
    /// name, use the label it was first logged with.
    /// </summary>
    private readonly Dictionary<string, string> labels = [];                            // full name -> label
    private readonly HashSet<(string FullName, uint Interface)> seen = [];              // logged as "seen"
    private readonly HashSet<(string FullName, uint Interface)> unusable = [];          // logged as unusable
    private string interfaces = "";
    /// <summary>
    /// Null means the browse is answering; the first answer logs nothing because null is already
    /// held, so "browse recovered" only follows a failure.
    /// </summary>
    private string? browseFailure;

    public DiscoveryLog(ILog log) => this.log = log;

    /// <summary>The browse's start call failed.</summary>
    public void BrowseFailed(uint status) => BrowseOutcome($"status {status}");

    /// <summary>The browse did not start.</summary>
    public void BrowseNotStarted() => BrowseOutcome("did not start");

    /// <summary>The browse started and is answering queries.</summary>
    public void BrowseAnswered() => BrowseOutcome(null);

    /// <summary>
    /// Logs the live interfaces that discovery can use, when that set changes. Passes where the
    /// set is unchanged log nothing.
    /// </summary>
    public void Interfaces(IEnumerable<LinkInterface> links)
    {
        // Sorted by interface id with ordinal comparison, so the same set always yields the same
        // description and the change test below is not fooled by enumeration order.
        var present = new SortedDictionary<string, (uint Index, LinkKind Kind)>(StringComparer.Ordinal);
        foreach (var link in links)
        {
            // Interfaces whose id has no adapter index are left out, since sightings are keyed by
            // index and could never match them.
            if (link.IsLive && InterfaceIds.TryIndex(link.Id, out var index))
            {
                present[link.Id.Value] = (index, link.Kind);
            }
        }

        // With no live interface the text is "none", which differs from the initial empty string,
        // so the first pass always logs.
        var description = present.Count == 0
            ? "none"
            : string.Join(", ", present.Select(entry => $"{entry.Key} {entry.Value.Kind}"));

        using (gate.EnterScope())
        {
            // The unusable line is logged once per service and interface; an interface that is no
            // longer live is forgotten here, so the line is written again if it comes back. It is
            // told apart by adapter index, not by name.
            unusable.RemoveWhere(key => !present.Values.Any(value => value.Index == key.Interface));

            // Only the comparison and update happen under the lock; the write happens outside it
            // so logging never holds up other callers.
            if (description == interfaces) return;
            interfaces = description;
        }

        log.Write(LogLevel.Debug, Category, "live interfaces: " + description);
    }

    /// <summary>A sighting left the answer set.</summary>
    public void Gone(ServiceSighting sighting, string reason)
    {
        using (gate.EnterScope())
        {
            // Both sets are cleared so that a reappearing service is logged as seen again and its
            // unusable line can be written again.
            seen.Remove((sighting.FullName, sighting.Interface));
            unusable.Remove((sighting.FullName, sighting.Interface));
        }

        log.Write(LogLevel.Debug, Category,
            $"gone {Label(sighting.FullName, sighting.Record.Installation)} on interface {sighting.Interface}: {reason}");
    }

    /// <summary>Resolving this service failed; logged once per service and interface.</summary>
    public void ResolveFailed(string name, uint interfaceIndex, uint status)
    {
        // Only the first failure for this pair is logged; a later good resolve in Resolved clears
        // the mark so a new failure is reported again.
        if (Unusable(name, interfaceIndex, out var label))
        {
            log.Write(LogLevel.Info, Category,
                $"resolve of {label} on interface {interfaceIndex} failed: status {status}");
        }
    }

    /// <summary>A sighting has been decoded.</summary>
    public void Resolved(ServiceSighting sighting)
    {
        // Logged as seen before the endpoint check, so even a sighting with no usable address
        // leaves its advertised details in the log.
        Seen(sighting);
        if (!DisplayAssembler.HasEndpoint(sighting))
        {
            if (Unusable(sighting.FullName, sighting.Interface, out var label))
            {
                log.Write(LogLevel.Info, Category,
                    $"resolve of {label} on interface {sighting.Interface} gave no usable address");
            }

            return;
        }

        using (gate.EnterScope())
        {
            // A usable result clears the mark, so if the same pair later becomes unusable the line
            // is written again.
            unusable.Remove((sighting.FullName, sighting.Interface));
        }
    }

    /// <summary>The discovered display left the assembled picture; its deduplication state goes with it.</summary>
    public void Forget(string name)
    {
        using (gate.EnterScope())
        {
            labels.Remove(name);
            seen.RemoveWhere(key => key.FullName == name);
            unusable.RemoveWhere(key => key.FullName == name);
        }
    }

    /// <summary>
    /// One line when a service on an interface first becomes known, holding what it advertised so
    /// that a line that looks wrong can be traced back to what was seen. Later sightings of the same
    /// service on the same interface log nothing.
    /// </summary>
    private void Seen(ServiceSighting sighting)
    {
        var record = sighting.Record;
        var label = Label(sighting.FullName, record.Installation);

        using (gate.EnterScope())
        {
            labels[sighting.FullName] = label;
            // The label is refreshed on every sighting, but the line is written only for a pair
            // not already in the set.
            if (!seen.Add((sighting.FullName, sighting.Interface))) return;
        }

        // Addresses and full names are not listed; the label identifies the instance.
        log.Write(LogLevel.Debug, Category,
            $"seen {label} on interface {sighting.Interface}: " +
            $"install id {(record.Installation is null ? "missing or invalid" : "valid")}, " +
            $"protocol {record.ProtocolVersion?.ToString() ?? "missing or invalid"}" +
            $"{(record.IsIPv6Off ? ", IPv6 off" : "")}");
    }

    /// <summary>Reports whether this (service, interface) pair is newly unusable, and its label.</summary>
    private bool Unusable(string name, uint interfaceIndex, out string label)
    {
        using (gate.EnterScope())
        {
            // A name never seen falls back to the hash label, so a resolve failure before any
            // sighting still gets a stable label.
            label = labels.TryGetValue(name, out var known) ? known : Label(name, null);
            return unusable.Add((name, interfaceIndex));
        }
    }

    private void BrowseOutcome(string? failure)
    {
        using (gate.EnterScope())
        {
            // Equal outcomes are repeats; only a change of failure text, or a move between failing
            // and answering, is logged.
            if (failure == browseFailure) return;
            browseFailure = failure;
        }

        if (failure is null)
        {
            log.Write(LogLevel.Debug, Category, "browse recovered");
        }
        else
        {
            log.Write(LogLevel.Info, Category, "browse failed: " + failure);
        }
    }

    /// <summary>
    /// Without an installation id the label is "unnamed-" plus the first 4 bytes of the name's
    /// SHA-256 as 8 lowercase hex digits, so the same instance gets the same label and its name
    /// stays out of the log.
    /// </summary>
    private static string Label(string fullName, InstallationId? installation) =>
        installation is { } id
            ? id.ToString()
            : "unnamed-" + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(fullName)).AsSpan(0, 4))
                .ToLowerInvariant();
}
