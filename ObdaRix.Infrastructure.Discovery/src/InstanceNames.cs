using System.Text;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Names of discovered display services.
/// </summary>
internal static class InstanceNames
{
    /// <summary>The service type this application advertises and browses for.</summary>
    public const string ServiceType = "_obdarix._tcp";

    private const string Suffix = "." + ServiceType + ".local";

    /// <summary>
    /// Recovers the advertised instance label (normally a display name) from a full service instance
    /// name, undoing the \DDD decimal escapes and \X character escapes. The text is reassembled from
    /// its UTF-8 bytes (RFC 6763).
    /// </summary>
    public static string DisplayName(string fullName)
    {
        // The suffix is removed case-insensitively; a name without it is decoded whole.
        var label = fullName.EndsWith(Suffix, StringComparison.OrdinalIgnoreCase)
            ? fullName[..^Suffix.Length]
            : fullName;

        var bytes = new List<byte>(label.Length);

        for (var i = 0; i < label.Length; i++)
        {
            // A backslash that is the last character is kept as a literal backslash.
            if (label[i] != '\\' || i + 1 == label.Length) AppendUtf8(bytes, label, ref i);
            else if (i + 3 < label.Length &&
                     TryDecimalByte(label.AsSpan(i + 1, 3), out var value))
            {
                bytes.Add(value);
                i += 3;
            }
            else
            {
                // Skips the backslash so the next character, or surrogate pair, is taken
                // literally.
                i++;
                AppendUtf8(bytes, label, ref i);
            }
        }
        // Escaped bytes and literal characters are joined into one byte sequence first, so a
        // multibyte character written as several \DDD escapes decodes as a single character.
        return Encoding.UTF8.GetString([.. bytes]);
    }

    private static bool TryDecimalByte(ReadOnlySpan<char> digits, out byte value)
    {
        value = 0;
        // The all-digit check rejects signs and spaces that byte.TryParse would otherwise accept.
        return digits.ToString().All(char.IsAsciiDigit)
               && byte.TryParse(digits, out value);
    }

    private static void AppendUtf8(List<byte> bytes, string text, ref int index)
    {
        // A high surrogate is encoded together with the next character so a pair becomes one UTF-8
        // sequence; a lone one at the end is encoded alone.
        var length = char.IsHighSurrogate(text[index]) && index + 1 < text.Length ? 2 : 1;
        bytes.AddRange(Encoding.UTF8.GetBytes(text.Substring(index, length)));
        index += length - 1;
    }
}
