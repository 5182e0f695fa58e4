using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// The obdarix's discovery adapter on Windows. Each start opens a discovery session for
/// the given listener.
/// </summary>
public sealed class WindowsDisplayDiscovery(ILinkFacts links, ILog log) : IDisplayDiscovery
{
    /// <summary>
    /// Each start gets its own DiscoveryLog, so suppression of repeated lines never carries over
    /// between sessions.
    /// </summary>
    public IDisposable Start(IDiscoveryListener listener) =>
        new DiscoverySession(links, new DiscoveryLog(log), listener);
}
