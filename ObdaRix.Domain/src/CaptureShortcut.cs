namespace ObdaRix.Domain;

/// <summary>
/// A capture shortcut: the modifier rows held with one key - “⇧F13” or
/// “PrintScreen”. Stored as the row-prefixed string (“control_option:S”).
///
/// Held-modifier rows go with the key; PrintScreen and F13–F24 are the only
/// keys accepted without any modifier.
/// </summary>
public readonly record struct CaptureShortcut(ShortcutModifiers Modifiers, string Key)
{
    /// <summary>
    /// Also a valid key name on its own, accepted with no modifier.
    /// </summary>
    private const string PrintScreen = "PrintScreen";

    public static CaptureShortcut CaptureAreaDefault { get; } =
        new(ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win, "S");

    public static CaptureShortcut RecordScreenDefault { get; } =
        new(ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win, "R");

    /// <summary>The rows in their settled order, for the stored form.</summary>
    public static string ModifierTokens(ShortcutModifiers modifiers) =>
        string.Join("_", Tokens
            .Where(pair => modifiers.HasFlag(pair.Flag))
            .Select(pair => pair.Name));

    /// "<modifier rows>:<key>", the rows joined "control_option_command".
    public string Stored => ModifierTokens(Modifiers) + ":" + Key;

    /// <summary>
    /// Matches case-sensitively, so "printscreen" is neither this nor a valid key name.
    /// </summary>
    public bool IsPrintScreen => Key == PrintScreen;

    /// F13 — F24, accepted without any modifier.
    public bool IsHighFunctionKey => FunctionNumber(Key) is >= 13 and <= 24;

    /// The stored form read back — null on an unknown or repeated row token,
    /// or on a key outside the accepted names.
    public static CaptureShortcut? Parse(string stored)
    {
        // Split on every colon, so a stored form with a second colon gives three parts and is
        // refused; an empty row part before the colon is accepted as no modifiers.
        string[] parts = stored.Split(':');
        if (parts.Length != 2 || !IsKeyName(parts[1]))
            return null;

        ShortcutModifiers modifiers = 0;
        // An empty row part would split into one empty token that matches no row, so it is skipped
        // to let ":PrintScreen" parse with no modifiers.
        foreach (string token in parts[0].Length == 0 ? Array.Empty<string>() : parts[0].Split('_'))
        {
            var pair = Tokens.FirstOrDefault(row => row.Name == token);
            // A missing token leaves the default tuple whose Name is null; a flag already set
            // means the row was repeated, as in "shift_shift:A".
            if (pair.Name == null || modifiers.HasFlag(pair.Flag))
                return null;
            modifiers |= pair.Flag;
        }

        return new CaptureShortcut(modifiers, parts[1]);
    }

    /// "A"-"Z" (uppercase only), "0"-"9", "F1".."F24", "PrintScreen". Every
    /// other name — lowercase, punctuation, symbols — refuses.
    public static bool IsKeyName(string key) =>
        key == PrintScreen || (key.Length == 1 && (char.IsAsciiLetterUpper(key[0]) || char.IsAsciiDigit(key[0])))
        || FunctionNumber(key) is >= 1 and <= 24;

    /// The function-key number, canonical numerals — null for everything else.
    public static int? FunctionNumber(string key) =>
        key.Length is 2 or 3 && key[0] == 'F'
        && int.TryParse(key.AsSpan(1), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int number)
        && key[1] != '0' ? number : null;

    /// <summary>
    /// This order fixes the stored form, so "control_option:S" is written the same whatever order
    /// the flags were set in; reordering changes every stored string.
    /// </summary>
    static readonly (ShortcutModifiers Flag, string Name)[] Tokens =
    {
        (ShortcutModifiers.Control, "control"),
        (ShortcutModifiers.Alt, "option"),
        (ShortcutModifiers.Shift, "shift"),
        (ShortcutModifiers.Win, "command"),
    };
}

public static class CaptureShortcutRules
{
    /// <summary>
    /// The chooser's sets: the offered ones, then Control+Alt+Shift, then no
    /// modifier at all.
    /// </summary>
    public static readonly IReadOnlyList<ShortcutModifiers> OfferedSets =
        [..ShortcutModifierSets.Offered,
            ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Shift,
            (ShortcutModifiers)0];

    /// <summary>
    /// null when the shortcut is allowed — a NON-EMPTY modifier set, Print
    /// Screen or F13–F24 — and equal to none of the others; otherwise the
    /// reason it is refused.
    /// </summary>
    public static CaptureShortcutRefusal? Refusal(CaptureShortcut shortcut, IEnumerable<CaptureShortcut> others) =>
        (shortcut.Modifiers == 0 && !shortcut.IsPrintScreen && !shortcut.IsHighFunctionKey) ? CaptureShortcutRefusal.NoModifierKeys
        : others.Contains(shortcut) ? CaptureShortcutRefusal.SameAsOther
        : null;

    /// <summary>Print Screen with no modifier is Windows' own screenshot
    /// key.</summary>
    public static bool IsWindowsPrintScreen(CaptureShortcut shortcut) =>
        shortcut.Modifiers == 0 && shortcut.IsPrintScreen;

    /// <summary>
    /// Every window row's keys with that row's modifiers, kept where the key
    /// is a valid capture key name.
    /// </summary>
    public static IEnumerable<CaptureShortcut> WindowRowShortcuts(Func<WindowShortcutRow, ShortcutModifiers> modifiers)
    {
        // Keys whose names are not capture key names are dropped, so a window row's shortcut on
        // punctuation never counts as a clash.
        foreach (WindowShortcutRow row in Enum.GetValues<WindowShortcutRow>())
            foreach (ShortcutKey key in ShortcutKeys.Of(row))
            {
                var shortcut = new CaptureShortcut(modifiers(row), ShortcutKeys.Name(key));
                if (CaptureShortcut.IsKeyName(shortcut.Key))
                    yield return shortcut;
            }
    }
}
