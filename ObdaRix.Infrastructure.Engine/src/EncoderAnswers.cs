using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>
/// The encoder answers already had, so an adapter is asked once. An engine that could not answer
/// leaves nothing held, and the next query asks again.
/// </summary>
/// <param name="followsAdapter">
/// Whether an answer may name another adapter than the one asked about (the engine found the
/// encoders elsewhere), which probes then follow.
/// </param>
internal sealed class EncoderAnswers(bool followsAdapter)
{
    private readonly Lock gate = new();
    private readonly Dictionary<(GpuAdapter Adapter, bool Flag), EncoderCapabilities> held = [];

    /// <summary>The held answer for the adapter and flag, else the one asked for; none while the engine cannot answer.</summary>
    public EncoderCapabilities Query(GpuAdapter adapter, bool flag, Func<GpuAdapter, EncoderCapabilities?> ask)
    {
        lock (gate)
            if (held.TryGetValue((adapter, flag), out var known)) return known;

        // Asked outside the lock: an engine query can take a while.
        if (ask(adapter) is not { } answer) return EncoderCapabilities.None;
        lock (gate) held[(adapter, flag)] = answer;
        return answer;
    }

    /// <summary>A held answer for the adapter that found hardware encoders, if there is one.</summary>
    public EncoderCapabilities? HardwareOf(GpuAdapter adapter)
    {
        lock (gate)
            return held.Where(entry => entry.Key.Adapter == adapter && entry.Value.Adapter is not null)
                .Select(entry => entry.Value).FirstOrDefault();
    }

    /// <summary>The adapter to probe for the render adapter: where its encoders were found, when answers follow it.</summary>
    public GpuAdapter? ProbeAdapter(GpuAdapter? render)
    {
        if (render is not { } adapter) return null;
        if (!followsAdapter) return adapter;
        lock (gate)
            return held.Where(entry => entry.Key.Adapter == adapter)
                .Select(entry => entry.Value.Adapter).FirstOrDefault(found => found is not null) ?? adapter;
    }
}
