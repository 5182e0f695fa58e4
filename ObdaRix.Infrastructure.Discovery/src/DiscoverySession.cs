/*
 * Keeps a live set of "_obdarix._tcp" instances. One browse request learns the names, and one
 * resolve request per (name, live interface) turns each answer into a sighting. The sightings are
 * built into displays for the listener whenever they change. Every collection and the browse
 * generation are guarded by gate, while request handles are released outside it where possible.
 * Link changes drop sightings on dead interfaces, restart the browse and re-resolve. A periodic
 * timer re-resolves every name and reopens a browse that failed or never started.
 */
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// One serialized session of Bonjour discovery. Browse asks which names exist;
/// resolution asks where those names live, once per live interface.
/// </summary>
internal sealed class DiscoverySession : IDisposable
{
    /// <summary>
    /// This serves as both the first due time and the repeat, so the first refresh comes one period
    /// after construction.
    /// </summary>
    private static readonly TimeSpan RefreshPeriod = TimeSpan.FromSeconds(15);

    private readonly ILinkFacts links;
    private readonly DiscoveryLog log;
    private readonly IDiscoveryListener listener;
    private readonly IDisposable linkWatch;
    private readonly System.Threading.Timer refresh;
    private readonly Lock gate = new();
    private readonly Lock notifyGate = new();
    private readonly HashSet<string> names = [];
    /// <summary>
    /// These are names with a remove event whose resolves or sightings are not yet settled.
    /// </summary>
    private readonly HashSet<string> leaving = [];
    private readonly Dictionary<(string Name, uint Interface), ServiceSighting> sightings = [];
    /// <summary>
    /// These are in-flight resolves, at most one per key; a finished one is removed in OnResolved.
    /// </summary>
    private readonly Dictionary<(string Name, uint Interface), PendingRequest> resolving = [];
    private PendingRequest? browse;
    /// <summary>
    /// Each StartBrowse increments this, and callbacks carry the number they were started with. A
    /// late answer from a retired browse fails the equality checks and changes nothing.
    /// </summary>
    private int browseGeneration;
    private bool disposed;

    public DiscoverySession(ILinkFacts links, DiscoveryLog log, IDiscoveryListener listener)
    {
        this.links = links;
        this.log = log;
        this.listener = listener;
        linkWatch = links.Watch(new LinkListener(this));
        // Timer callbacks run on the thread pool, so Refresh takes gate itself.
        refresh = new System.Threading.Timer(_ => Refresh(), null, RefreshPeriod, RefreshPeriod);
        lock (gate) StartBrowse();
    }

    /// <summary>
    /// All bookkeeping ends under the lock, so a completion that won the race
    /// mutates nothing afterwards.
    /// </summary>
    public void Dispose()
    {
        PendingRequest[] doomed;
        lock (gate)
        {
            disposed = true;
            // The requests are gathered here so that they can be disposed after the lock is
            // released.
            doomed = [.. resolving.Values, .. browse is null ? System.Array.Empty<PendingRequest>() : new[] { browse }];
            resolving.Clear();
            browse = null;
        }
        linkWatch.Dispose();
        refresh.Dispose();
        foreach (var request in doomed) request.Dispose();
    }

    /// <summary>The name inventory survives; only the question is replaced.</summary>
    private void RestartBrowse()
    {
        PendingRequest? retired;
        lock (gate)
        {
            if (disposed) return;
            retired = browse;
            StartBrowse();
        }
        retired?.Dispose();
    }

    private void StartBrowse()
    {
        // The caller must hold gate.
        var generation = ++browseGeneration;
        var request = PendingRequest.Browse("_obdarix._tcp",
            (status, records) => OnBrowse(generation, status, records));
        browse = request;
        // A null request leaves browse null, which the next Refresh retries.
        if (request is null) log.BrowseNotStarted();
    }

    private void OnBrowse(int generation, uint status, nint records)
    {
        if (status != 0)
        {
            if (BrowseFailed(generation)) log.BrowseFailed(status);
            return;
        }

        bool changed = false;
        lock (gate)
        {
            if (disposed || generation != browseGeneration) return;
            log.BrowseAnswered();

            var live = LiveInterfaces();
            foreach (var (instance, add) in DnsSdApi.ReadBrowse(records))
            {
                if (add)
                {
                    // The non-short-circuit | runs both calls. A new name resolves because Add
                    // returns true. A leaving name that reappears is taken off leaving and
                    // resolved again. A known, settled name gives false | false and is skipped.
                    if (names.Add(instance) | leaving.Remove(instance)) Resolve(instance, live);
                }
                else if (names.Contains(instance) && leaving.Add(instance))
                {
                    // Only a known name is handled, and only once while it is leaving.
                    changed |= Goodbye(instance, live);
                }
            }
        }
        if (changed) Publish();
    }

    /// <summary>Releases the dead request outside the lock.</summary>
    private bool BrowseFailed(int generation)
    {
        PendingRequest? dead;
        lock (gate)
        {
            if (disposed || generation != browseGeneration) return false;
            dead = browse;
            browse = null;
        }
        dead?.Free();
        return true;
    }

    private bool Goodbye(string name, HashSet<uint> live)
    {
        bool changed = false;
        // Sightings on interfaces that are no longer live go at once. The rest are re-resolved,
        // and OnResolved either refreshes them or removes them because the name is leaving.
        foreach (var key in sightings.Keys.Where(key => key.Name == name && !live.Contains(key.Interface)).ToList())
            changed |= Remove(key, "goodbye");
        Resolve(name, live);
        SettleLeaving(name);
        return changed;
    }

    /// <summary>A name still being resolved or still sighted is not yet let go.</summary>
    private void SettleLeaving(string name)
    {
        if (!leaving.Contains(name)) return;
        // The name waits until every in-flight resolve for it has answered.
        if (resolving.Keys.Any(key => key.Name == name)) return;
        leaving.Remove(name);
        // A name that still has a fresh sighting stays known and is no longer leaving.
        if (!sightings.Keys.Any(key => key.Name == name))
        {
            names.Remove(name);
            log.Forget(name);
        }
    }

    /// <summary>
    /// A failed browse is reopened, never stacked; every known name is asked again.
    /// </summary>
    private void Refresh()
    {
        lock (gate)
        {
            if (disposed) return;
            if (browse is null) StartBrowse();
            var live = LiveInterfaces();
            // Keys already in flight are skipped in Resolve, so refreshes never stack requests.
            foreach (var name in names.ToList()) Resolve(name, live);
        }
    }

    private void Resolve(string name, HashSet<uint> live)
    {
        // The caller holds gate.
        if (disposed) return;
        // One request per (name, interface).
        foreach (var index in live)
        {
            (string Name, uint Interface) key = (name, index);
            if (resolving.ContainsKey(key)) continue;
            // A request that fails to start is not recorded, so a later refresh asks again.
            if (PendingRequest.Resolve(name, index, (status, instance) => OnResolved(key, status, instance)) is { } request)
                resolving[key] = request;
        }
    }

    private void OnResolved((string Name, uint Interface) key, uint status, nint instance)
    {
        var answer = status == 0 ? DnsSdApi.ReadInstance(instance) : null;
        // Host-to-host only: an IPv4 answer counts when it is a host address
        // inside a subnet of the interface it was resolved on.
        var ip4 = answer is { Ip4: { } address }
            && IsHostAddress(address)
            && AdapterInventory.IPv4Subnets(key.Interface).Any(subnet => subnet.Contains(address))
            ? address : null;
        bool changed = false;
        lock (gate)
        {
            // Only a request that is still tracked is freed here. Dispose clears the map and
            // releases the requests itself.
            if (resolving.Remove(key, out var request)) request.Free();
            if (disposed || !names.Contains(key.Name)) return;
            if (answer is not null && LiveInterfaces().Contains(key.Interface))
            {
                var sighting = new ServiceSighting(key.Name, key.Interface, answer.Port, ip4, answer.Ip6,
                    AdvertisedRecord.Parse(answer.Text));
                // Identical repeat answers from refreshes leave changed false, so they do not
                // republish.
                changed = !sightings.TryGetValue(key, out var previous) || !SameSighting(previous, sighting);
                sightings[key] = sighting;
                log.Resolved(sighting);
            }
            else if (leaving.Contains(key.Name))
            {
                changed = Remove(key, "goodbye");
            }
            else if (answer is null)
            {
                // A failed resolve for a name that is not leaving keeps any earlier sighting.
                log.ResolveFailed(key.Name, key.Interface, status);
            }
            SettleLeaving(key.Name);
        }
        if (changed) Publish();
    }

    private void LinksChanged()
    {
        bool changed = false;
        lock (gate)
        {
            var live = LiveInterfaces();
            foreach (var key in sightings.Keys.Where(key => !live.Contains(key.Interface)).ToList())
                changed |= Remove(key, "interface no longer live");
        }
        if (changed) Publish();
        // The question was enumerated when it was last asked: an interface
        // that came up afterwards is on no sending list of that question.
        RestartBrowse();
        // Refresh re-resolves every known name across the new set of live interfaces.
        Refresh();
    }

    private bool Remove((string Name, uint Interface) key, string reason)
    {
        if (!sightings.Remove(key, out var gone)) return false;
        log.Gone(gone, reason);
        return true;
    }

    private HashSet<uint> LiveInterfaces()
    {
        log.Interfaces(links.Current.Interfaces);
        var live = new HashSet<uint>();
        foreach (var link in links.Current.Interfaces)
            if (link.IsLive && InterfaceIds.TryIndex(link.Id, out var index)) live.Add(index);
        return live;
    }

    private void Publish()
    {
        // notifyGate delivers views to the listener in the order they were built. The view is
        // built under gate, but the listener is called after gate is released.
        lock (notifyGate)
        {
            IReadOnlyList<DiscoveredDisplay> view;
            lock (gate)
            {
                if (disposed) return;
                view = DisplayAssembler.Build(sightings.Values);
            }
            listener.DisplaysChanged(view);
        }
    }

    /// <summary>A usable IPv4 host address: unspecified, loopback, multicast and link-local are never a displays answer.</summary>
    internal static bool IsHostAddress(byte[] address)
        => address.Length == 4 && address[0] is not (0 or 127)
            && address[0] < 224 && !(address[0] == 169 && address[1] == 254);

    /// <summary>
    /// A null address compares equal to an empty one.
    /// </summary>
    private static bool SameSighting(ServiceSighting left, ServiceSighting right)
        => left.Port == right.Port
            && left.Record == right.Record
            && (left.Ip4 ?? []).SequenceEqual(right.Ip4 ?? [])
            && (left.Ip6 ?? []).SequenceEqual(right.Ip6 ?? []);

    /// <summary>
    /// The snapshot argument is ignored, because the session reads links.Current again.
    /// </summary>
    private sealed class LinkListener(DiscoverySession session) : ILinkFactsListener
    {
        public void LinksChanged(LinkFactsSnapshot facts) => session.LinksChanged();
    }
}
