/*
 * Adds GetOrAdd, which returns a key's value, first storing a new default-constructed one if the
 * key is missing.
 */
namespace ObdaRix.Application;

internal static class DictionaryExtensions
{
    public static TValue GetOrAdd<TKey, TValue>(this Dictionary<TKey, TValue> entries, TKey key)
        where TValue : new()
    {
        if (!entries.TryGetValue(key, out var value))
        {
            value = new TValue();
            entries[key] = value;
        }
        return value;
    }
}
