namespace ObdaRix.Infrastructure.Files;

/// <summary>Which names Windows can hold in a folder, and a free one for a name wanted there.</summary>
internal static class WindowsNames
{
    private const int LongestName = 255;

    private static readonly HashSet<string> Reserved = new(StringComparer.OrdinalIgnoreCase)
    {
        "CON", "PRN", "AUX", "NUL",
        "COM1", "COM2", "COM3", "COM4", "COM5", "COM6", "COM7", "COM8", "COM9",
        "LPT1", "LPT2", "LPT3", "LPT4", "LPT5", "LPT6", "LPT7", "LPT8", "LPT9",
    };

    private static readonly char[] Forbidden = ['<', '>', ':', '"', '/', '\\', '|', '?', '*'];

    /// <summary>
    /// Whether Windows can hold the name: not empty, no forbidden or control character, not ending in a
    /// space or a period, and not a device name, with or without an extension.
    /// </summary>
    public static bool IsValid(string name) =>
        name.Length is > 0 and <= LongestName
        && name.IndexOfAny(Forbidden) < 0
        && !name.Any(char.IsControl)
        && !name.EndsWith(' ')
        && !name.EndsWith('.')
        && !Reserved.Contains(name.Split('.')[0].TrimEnd(' '));

    /// <summary>
    /// The wanted name made valid, with " (2)", " (3)", ... added until it is not taken.
    /// </summary>
    public static string Free(string wanted, Func<string, bool> taken)
    {
        var valid = new string([.. wanted.Select(character => Array.IndexOf(Forbidden, character) >= 0 || char.IsControl(character) ? '_' : character)])
            .TrimEnd(' ', '.');
        valid = valid.Length == 0 ? "_" : IsValid(valid) ? valid : valid + "_";
        valid = valid.Length > LongestName - 8 ? valid[..(LongestName - 8)].TrimEnd(' ', '.') : valid;

        var name = valid;
        for (var number = 2; taken(name); number++)
        {
            name = $"{valid} ({number})";
        }

        return name;
    }
}
