/*
 * Holds known displays, settings and secret bytes in memory, seeded once from a ConsoleRecord and
 * served through three store interfaces. Every member takes the same lock, so the three
 * dictionaries can be used from several threads. The lists and byte arrays it hands out are
 * copies.
 */
using System.Collections.Frozen;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>The computer's own decisions, kept for the app's lifetime and never written to disk.</summary>
public sealed class ConsoleRecordStores : IKnownDisplays, ISettingsStore, ISecureStore {
    private readonly Dictionary<InstallationId, KnownDisplay> displays;
    private readonly Dictionary<string, object> settings;
    private readonly Dictionary<string, byte[]> secrets;
    private readonly object gate = new();

    public ConsoleRecordStores(ConsoleRecord record) {
        // ToDictionary throws if two displays in the record share an Id.
        displays = record.Displays.ToDictionary(display => display.Id, display =>
            new KnownDisplay(display.Id, display.Name, false, display.Measurements, display.DeviceKind));
        // Each display contributes one setting per chosen quality and one keyboard-mouse setting,
        // keyed by setting name; a repeated name makes ToDictionary throw.
        settings = record.Displays
            .SelectMany(display => display.Qualities.Select(chosen =>
                (ComputerSettings.Quality(display.Id, chosen.Key).Name, (object)chosen.Value)))
            .Concat(record.Displays.Select(display => (ComputerSettings.KeyboardMouse(display.Id).Name, (object)display.KeyboardMouse)))
            .ToDictionary(setting => setting.Item1, setting => setting.Item2);
        // Only displays with a pinned identity go into the single "connection.pins" secret.
        secrets = new Dictionary<string, byte[]> {
            ["connection.pins"] = TrustedDisplays.Record(record.Displays
                .Where(display => display.PinnedIdentity is not null)
                .Select(display => (display.Id, display.PinnedIdentity!))),
        };
    }

    public IReadOnlyList<KnownDisplay> Load() {
        lock (gate) { return [.. displays.Values]; }
    }

    public void Save(KnownDisplay display) {
        lock (gate) { displays[display.Id] = display; }
    }

    public void Forget(InstallationId display) {
        lock (gate) { displays.Remove(display); }
    }

    public T Read<T>(SettingKey<T> key) {
        // Falls back to key.Default when the name is missing or the stored object is not a T, such
        // as an int read through a SettingKey<string>.
        lock (gate) { return settings.TryGetValue(key.Name, out var value) && value is T read ? read : key.Default; }
    }

    public void Write<T>(SettingKey<T> key, T value) {
        lock (gate) { settings[key.Name] = value!; }
    }

    public void Remove(Func<string, bool> covers) {
        lock (gate) {
            // The keys are copied with ToList first, because removing entries while enumerating
            // the dictionary would throw.
            foreach (var name in settings.Keys.Where(covers).ToList()) {
                settings.Remove(name);
            }
        }
    }

    public SecureRead Read(string name) {
        // Returns a copy, so a caller changing the bytes leaves the stored secret unchanged.
        lock (gate) { return secrets.TryGetValue(name, out var value) ? SecureRead.Found(value.ToArray()) : SecureRead.Absent; }
    }

    public bool Write(string name, ReadOnlySpan<byte> value) {
        // The span is copied because it may point into the caller's memory; the write always
        // reports success.
        lock (gate) { secrets[name] = value.ToArray(); return true; }
    }

    public void Delete(string name) {
        lock (gate) { secrets.Remove(name); }
    }
}
