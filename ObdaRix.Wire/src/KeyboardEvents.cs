namespace ObdaRix.Wire;

/// <summary>Whether a key is going down, coming up, or being typed.</summary>
public static class KeyEvent
{
    public const string Down = "down";
    public const string Up = "up";
    public const string Text = "text";

    internal static readonly string[] All = [Down, Up, Text];
}

/// <summary>A modifier key, named the way Apple names them.</summary>
public static class KeyModifier
{
    public const string Shift = "shift";
    public const string Control = "control";
    public const string Option = "option";
    public const string Command = "command";
    public const string CapsLock = "capsLock";

    /// <summary>
    /// More than this many modifiers fails the whole list rather than trimming it.
    /// </summary>
    private const int MaximumCount = 16;

    /// <summary>
    /// The known modifiers, dropping the rest while listing each.
    /// </summary>
    internal static string[]? Known(string[]? modifiers, FieldCheck check, string prefix)
    {
        // A missing list stays missing rather than becoming empty.
        if (modifiers is null) return null;

        FieldCheck.Within(modifiers.Length, 0, MaximumCount, "modifiers", prefix);

        // Fast path: when every token is known, the caller's array is returned as is, with no
        // copy.
        if (Array.TrueForAll(modifiers, token => All.AsSpan().Contains(token)))
            return modifiers;

        List<string> kept = new(modifiers.Length);
        for (var index = 0; index < modifiers.Length; index++)
            if (All.AsSpan().Contains(modifiers[index])) kept.Add(modifiers[index]);
            else check.Listed.Add($"{prefix}modifiers[{index}]");

        // Order of the kept tokens follows the input; duplicates are not removed.
        return [.. kept];
    }

    internal static readonly string[] All = [Shift, Control, Option, Command, CapsLock];
}

/// <summary>What the operator did to the keyboard.</summary>
public sealed record KeyboardState(bool OnScreen) : IControlMessage
{
    /// <inheritdoc />
    public static ushort Kind => 43;
}
