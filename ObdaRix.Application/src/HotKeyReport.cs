using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What registering a group of shortcuts found: the shortcuts another application
/// took first, and a detail for the log.
/// </summary>
/// <param name="Taken">The shortcuts another application registered first.</param>
/// <param name="Detail">The shortcuts that are not available and why, or empty.</param>
internal sealed record HotKeyReport<TKey>(HashSet<TKey> Taken, string Detail)
{
    /// <summary>Collects what a group's attempts found taken, and the not-available detail for the log.</summary>
    public static HotKeyReport<TKey> Of(IReadOnlyDictionary<TKey, HotKeyRegistration> results)
    {
        // Every shortcut that did not register, whatever the reason, goes into the log detail.
        var notAvailable = results.Where(result => result.Value is not HotKeyRegistration.Succeeded).ToList();
        var taken = new HashSet<TKey>();
        // Only shortcuts another application holds go into Taken; other failures appear only in
        // the detail.
        foreach (var key in notAvailable.Where(result => result.Value is HotKeyRegistration.Taken).Select(result => result.Key)) taken.Add(key);
        // With nothing unavailable the detail is empty; otherwise it starts with "; not available:
        // " so it can be appended to a log line.
        return new HotKeyReport<TKey>(
            taken,
            notAvailable.Count == 0 ? "" : "; not available: " + string.Join(", ", notAvailable.Select(result => $"{result.Key} {result.Value}")));
    }
}
