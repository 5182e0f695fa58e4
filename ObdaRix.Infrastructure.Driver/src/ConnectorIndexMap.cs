using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Driver;

/// <summary>
/// The connector each display's virtual monitor is added at. Windows remembers a monitor's place
/// in the arrangement by its connector, so a display keeps the one it was first given, and no two
/// displays share one. Kept in the settings, so the Host can be handed the same numbers.
/// </summary>
public sealed class ConnectorIndexMap
{
    private static readonly SettingKey<Dictionary<Guid, uint>?> Connectors = new("driver.connectors", null);

    private readonly ISettingsStore settings;
    private readonly object gate = new();

    public ConnectorIndexMap(ISettingsStore settings) => this.settings = settings;

    /// <summary>The connector kept for the display, if any.</summary>
    public uint? Known(InstallationId display)
    {
        lock (gate) return Read().TryGetValue(display.Value, out var connector) ? connector : null;
    }

    /// <summary>
    /// The display's own connector when it is not taken; otherwise the lowest one that is neither
    /// taken nor kept for another display. Null when none is left.
    /// </summary>
    public uint? Choose(InstallationId display, IReadOnlySet<uint> taken)
    {
        lock (gate)
        {
            var kept = Read();
            if (kept.TryGetValue(display.Value, out var own) && !taken.Contains(own)) return own;

            var others = kept.Where(entry => entry.Key != display.Value).Select(entry => entry.Value).ToHashSet();
            for (var connector = 0u; connector < ConsoleRecord.MaxDisplays; connector++)
                if (!taken.Contains(connector) && !others.Contains(connector)) return connector;
            return null;
        }
    }

    /// <summary>Keeps the connector for the display; a display that held it before gives it up.</summary>
    public void Keep(InstallationId display, uint connector)
    {
        lock (gate)
        {
            var kept = new Dictionary<Guid, uint>(Read().Where(entry => entry.Value != connector));
            kept[display.Value] = connector;
            settings.Write(Connectors, kept);
        }
    }

    public void Forget(InstallationId display)
    {
        lock (gate)
        {
            var kept = new Dictionary<Guid, uint>(Read());
            if (kept.Remove(display.Value)) settings.Write(Connectors, kept);
        }
    }

    private Dictionary<Guid, uint> Read() => settings.Read(Connectors) ?? [];
}
