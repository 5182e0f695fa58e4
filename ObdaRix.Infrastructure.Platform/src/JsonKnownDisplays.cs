using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Remembers every display this PC has drawn on, inside the settings store.
/// </summary>
/// <remarks>
/// The list rides in settings rather than in a file of its own, because the store already has what a
/// loose record needs — atomic replacement, and logging when that fails. Keeping a second store for one list
/// would repeat all of that for no gain.
/// </remarks>
public sealed class JsonKnownDisplays : IKnownDisplays
{
    private static readonly SettingKey<List<KnownDisplay>> Records =
        new("displays.known", new List<KnownDisplay>());

    private ISettingsStore settings;
    private readonly object gate;

    public JsonKnownDisplays(ISettingsStore settings)
    {
        this.settings = settings;
        gate = new();
    }

    public IReadOnlyList<KnownDisplay> Load()
    {
        lock (gate)
        {
            return settings.Read(Records);
        }
    }

    /*
     * Read-modify-write: the store replaces the list as a whole,
     * so keeping the records of every other display means reading them back before the write.
     */
    public void Save(KnownDisplay display)
    {
        lock (gate)
        {
            // Any record with the same Id is dropped and the new one appended, so a display
            // appears once and the latest save comes last.
            settings.Write(Records, [.. settings.Read(Records).Where(known => known.Id != display.Id), display]);
        }
    }

    public void Forget(InstallationId display)
    {
        lock (gate)
        {
            // Forgetting an Id that is not stored writes the list back unchanged.
            settings.Write(Records, settings.Read(Records).Where(known => known.Id != display).ToList());
        }
    }
}
