using System.Text.Json;
using System.Text.Json.Serialization;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Keeps settings in one JSON file, written to a sibling and published with a single replace.
/// </summary>
/// <remarks>
/// Settings are local state, not an interchange format: a value that fails to read falls back to its default,
/// and a later write replaces a file that did not parse. Writes are cheap at the rate people change settings,
/// which is why one read-modify-write under a lock is the whole story rather than anything smarter.
/// </remarks>
public sealed class JsonSettingsStore : ISettingsStore
{
    private static readonly JsonSerializerOptions Options = new()
    {
        Converters = { new JsonStringEnumConverter() }
    };

    private string path;
    private ILog log;
    private readonly object gate;
    private Dictionary<string, JsonElement>? values;

    public JsonSettingsStore(string path, ILog log)
    {
        this.path = path;
        this.log = log;
        gate = new();
    }

    public T Read<T>(SettingKey<T> key)
    {
        lock (gate)
        {
            if (!Values().TryGetValue(key.Name, out var element))
            {
                return key.Default;
            }

            try
            {
                // A JSON null deserializes to null and falls back to the default, just as a value
                // of the wrong shape does.
                return JsonSerializer.Deserialize<T>(element, Options) is { } value ? value : key.Default;
            }
            catch (JsonException)
            {
                return key.Default;
            }
        }
    }

    public void Write<T>(SettingKey<T> key, T value)
    {
        lock (gate)
        {
            var all = Values();
            // The change goes into the cached dictionary even if Save then refuses or fails, so
            // reads reflect it for the rest of the process.
            all[key.Name] = JsonSerializer.SerializeToElement(value, Options);
            Save(all);
        }
    }

    /// <summary>
    /// Takes away every value whose name the predicate covers, in one save.
    /// </summary>
    public void Remove(Func<string, bool> covers)
    {
        lock (gate)
        {
            var all = Values();
            var names = all.Keys.Where(covers).ToList();

            /*
             * Nothing to take away is nothing to save: saving an unchanged file would only rewrite the same bytes.
             */
            if (names.Count == 0)
            {
                return;
            }

            foreach (var name in names)
            {
                all.Remove(name);
            }

            Save(all);
        }
    }

    private void Save(Dictionary<string, JsonElement> all)
    {
        /*
         * A file that could not be read is left alone: saving now, without the values it holds, would destroy it.
         */
        if (values is null)
        {
            log.Write(
                LogLevel.Warning,
                "settings",
                "The settings file was not written because it could not be read first");

            return;
        }

        try
        {
            AtomicFile.Write(path, JsonSerializer.SerializeToUtf8Bytes(all, Options));
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Error, "settings", $"The settings file could not be written: {fault.Message}");
        }
    }

    /*
     * Every caller holds the gate, so the first read is never raced; the dictionary is then only ever mutated inside it.
     * A file that could not be read is tried again on the next call.
     */
    private Dictionary<string, JsonElement> Values() => (values ??= Load()) ?? [];

    /*
     * A file left behind by a crash, or edited into something broken, must never stop the application starting: it falls back to
     * every default, and the next save replaces the broken file.
     */
    private Dictionary<string, JsonElement>? Load()
    {
        try
        {
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllBytes(path), Options) ?? []
                : [];
        }
        catch (JsonException fault)
        {
            log.Write(LogLevel.Error, "settings", $"The settings file does not parse and was set aside: {fault.Message}");

            SetAside();

            return [];
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            /*
             * A file that exists but cannot be read now is left as it is; returning null keeps the next save from overwriting it.
             */
            log.Write(LogLevel.Warning, "settings", $"The settings file could not be read, defaults apply until it can: {fault.Message}");

            return null;
        }
    }

    private void SetAside()
    {
        try
        {
            // Overwrite keeps only the latest broken copy; an earlier .unreadable file is
            // replaced.
            File.Move(path, path + ".unreadable", overwrite: true);
        }
        catch (Exception fault) when (fault is IOException or UnauthorizedAccessException)
        {
            /*
             * Not being able to move it changes nothing about what is read now; the next save replaces it.
             */
            log.Write(LogLevel.Error, "settings", $"The unparsable settings file could not be set aside: {fault.Message}");
        }
    }
}
