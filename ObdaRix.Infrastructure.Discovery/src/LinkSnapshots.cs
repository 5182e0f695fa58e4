using System.Net.NetworkInformation;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

/// Classifies one adapter inventory into a `LinkFactsSnapshot`; the single
/// place the slice 0 classification is consumed, so the shipped rule holds.
internal static class LinkSnapshots
{
    public static LinkFactsSnapshot Build(IEnumerable<AdapterFacts> adapters)
    {
        List<LinkInterface> links = [];
        long thunderboltSpeedBitsPerSecond = 0;
        string? ipv6OffAdapter = null;

        // Ordering by index makes the first IPv6-off adapter and the link list stable between
        // reads, which SameFacts relies on.
        foreach (AdapterFacts adapter in adapters.OrderBy(static adapter => adapter.Index))
        {
            if (!adapter.HasIPv6)
            {
                // Only the lowest-indexed live adapter that classifies as a link is reported as
                // IPv6-off; adapters without IPv6 never enter the link list.
                if (adapter.IsUp && AdapterClassifier.Classify(adapter) is not null && ipv6OffAdapter is null)
                {
                    ipv6OffAdapter = adapter.Name;
                }
                continue;
            }

            LinkInterface? link = AdapterClassifier.ToLink(adapter);
            if (link is null)
            {
                continue;
            }
            links.Add(link);
            // Speed counts only live Thunderbolt links; with several, the fastest wins.
            if (link is { Kind: LinkKind.Thunderbolt, IsLive: true })
            {
                thunderboltSpeedBitsPerSecond = Math.Max(thunderboltSpeedBitsPerSecond, adapter.SpeedBitsPerSecond);
            }
        }

        // A zero speed, meaning no live Thunderbolt link or an unreported speed, becomes null
        // rather than a zero rate.
        return new LinkFactsSnapshot(
            links,
            thunderboltSpeedBitsPerSecond > 0 ? new BitRate(thunderboltSpeedBitsPerSecond) : null,
            ipv6OffAdapter);
    }

    /// Facts equality for change detection. Compares classified values only,
    /// never a raw identity string.
    public static bool SameFacts(LinkFactsSnapshot left, LinkFactsSnapshot right) =>
        left.ThunderboltSpeed == right.ThunderboltSpeed &&
        left.IPv6OffAdapter == right.IPv6OffAdapter &&
        left.Interfaces.SequenceEqual(right.Interfaces);
}

/// Observed adapter facts from the Windows network tables, with change
/// detection so the caller is notified only of a real difference.
public sealed class WindowsLinkFacts : ILinkFacts, IDisposable
{
    private readonly Lock gate = new();
    private readonly Lock notifyGate = new();
    private readonly List<ILinkFactsListener> listeners = [];
    private readonly Func<IReadOnlyList<AdapterFacts>> read;
    private InterfaceChangeWatch? watch;
    private LinkFactsSnapshot current;

    public WindowsLinkFacts() : this(AdapterInventory.Read)
    {
    }

    internal WindowsLinkFacts(Func<IReadOnlyList<AdapterFacts>> read)
    {
        this.read = read;
        // The initial snapshot is taken before any watch exists, so the first change is compared
        // against real facts.
        current = LinkSnapshots.Build(read());
    }

    public LinkFactsSnapshot Current
    {
        get
        {
            using Lock.Scope scope = gate.EnterScope();
            return current;
        }
    }

    public IDisposable Watch(ILinkFactsListener listener)
    {
        using Lock.Scope scope = gate.EnterScope();
        // The OS change watch starts lazily on the first subscriber and is shared by all later
        // ones.
        watch ??= new InterfaceChangeWatch(Refresh);
        listeners.Add(listener);
        return new Subscription(this, listener);
    }

    internal void Refresh()
    {
        // Notification order must match observation order: a second adapter
        // change can land while listeners are still running, and publishing
        // out of sequence would despatch a stale state last.
        using Lock.Scope notify = notifyGate.EnterScope();
        // Reading happens under notifyGate but outside gate, so Current stays readable during the
        // slow enumeration.
        LinkFactsSnapshot fresh = LinkSnapshots.Build(read());
        ILinkFactsListener[] targets;
        using (Lock.Scope scope = gate.EnterScope())
        {
            // Unchanged facts end the refresh here, so listeners hear only real differences.
            if (LinkSnapshots.SameFacts(fresh, current))
            {
                return;
            }
            current = fresh;
            // Listeners are copied under the lock and called outside it, so a listener may
            // subscribe or unsubscribe without deadlocking.
            targets = listeners.ToArray();
        }
        foreach (ILinkFactsListener listener in targets)
        {
            listener.LinksChanged(fresh);
        }
    }

    public void Dispose()
    {
        using Lock.Scope scope = gate.EnterScope();
        // Dispose drops all listeners; a later Watch call starts a new change watch.
        watch?.Dispose();
        watch = null;
        listeners.Clear();
    }

    private void Unwatch(ILinkFactsListener listener)
    {
        using Lock.Scope scope = gate.EnterScope();
        // Removes one registration; a listener added twice needs two disposals.
        listeners.Remove(listener);
    }

    private sealed class Subscription(WindowsLinkFacts owner, ILinkFactsListener listener) : IDisposable
    {
        public void Dispose() => owner.Unwatch(listener);
    }
}
