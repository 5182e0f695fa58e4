/*
 * Turns text keys into strings formatted for the current culture. Every method reads its patterns
 * through Get, which caches each text the source finds. Composite texts wrap values in further
 * catalog patterns.
 */
using System.Collections.Concurrent;
using System.Globalization;

namespace ObdaRix.Text;

public sealed class TextCatalog
{
    private readonly ConcurrentDictionary<string, string> found = new(StringComparer.Ordinal);
    private ITextSource source;

    public TextCatalog(ITextSource source) => this.source = source;

    /// <summary>
    /// Keys compare ordinally. A missing text throws inside GetOrAdd and is not stored, so a later
    /// call asks the source again.
    /// </summary>
    public string Get(string key) => found.GetOrAdd(key, static (_, source) => source.Find(_) ?? throw new KeyNotFoundException($"No text for \"{_}\""), source);

    public string Format(string key, params object[] arguments) => string.Format(CultureInfo.CurrentCulture, Get(key), arguments);

    public string Pair(string first, string second) => Format("format.pair", first, second);

    /// <summary>
    /// Reads key#one only when count is exactly 1, else key#other; count is argument 0, followed by
    /// the extras.
    /// </summary>
    public string Plural(string key, long count, params object[] more)
        => string.Format(CultureInfo.CurrentCulture, Get(key + "#" + (count == 1 ? "one" : "other")),
            [count, .. more]);

    public string Whole(long value) => value.ToString("N0", CultureInfo.CurrentCulture);

    public string Spaced(string value, string unitKey) => Format("format.spaced", value, Get(unitKey));

    /// <summary>
    /// Under 10 keeps one optional decimal (3.14 gives 3.1); otherwise rounds to a whole number
    /// (12.6 gives 13).
    /// </summary>
    public string Decimal(double value, string unitKey)
        => Spaced((value < 10 ? value.ToString("0.#", CultureInfo.CurrentCulture)
                              : value.ToString("0", CultureInfo.CurrentCulture)), unitKey);

    public string Milliseconds(long milliseconds) => Spaced(Whole(milliseconds), "unit.milliseconds");

    public string WaitDuration(TimeSpan wait)
    {
        // Rounds up to at least 1 second. Minutes and hours also round up: 61 s gives 2 minutes,
        // and 3601 s gives 61 minutes, shown as 2 hours.
        var seconds = Math.Max((long)Math.Ceiling(wait.TotalSeconds), 1);
        var minutes = (seconds + 59) / 60;
        return seconds < 60
            ? Plural("format.seconds", seconds)
            : minutes < 60
                ? Plural("format.minutes", minutes)
                : Plural("format.hours", (minutes + 59) / 60);
    }

    public string CodecName(ObdaRix.Domain.CodecKind codec, string rawName) =>
        codec switch
        {
            ObdaRix.Domain.CodecKind.Raw => rawName,
            ObdaRix.Domain.CodecKind.Hevc => Get("advanced.hevc"),
            _ => Get("advanced.h264")
        };
}
