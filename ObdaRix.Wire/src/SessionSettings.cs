namespace ObdaRix.Wire;

/// <summary>A settings change, applied and then retained.</summary>
/// <remarks>The trailing fields are optional, so a message can leave them absent.</remarks>
public sealed record SessionSettings(
    /// <summary>The input, from <see cref="InputReadiness"/>.</summary>
    string Input,
    /// <summary>Turns the sound on or off.</summary>
    bool Sound,
    /// <summary>Turns the microphone on or off.</summary>
    bool Microphone,
    /// <summary>Turns the camera on or off.</summary>
    bool Camera,
    /// <summary>The quality level, from <see cref="QualityLevel"/>.</summary>
    string Level,
    /// <summary>The recommended quality level, from <see cref="QualityLevel"/>, if any.</summary>
    string? Recommended = null,
    /// <summary>The most recent test, if any.</summary>
    LastTest? LastTest = null,
    /// <summary>The quality levels that are not available, each with its reason.</summary>
    LevelRestriction[]? Unavailable = null,
    /// <summary>Notes about quality levels, each with its level.</summary>
    LevelNote[]? Notes = null,
    /// <summary>Whether the keyboard passes through, if set.</summary>
    bool? Keyboard = null,
    /// <summary>Whether the pencil is plain, if set.</summary>
    bool? PlainPencil = null) : IControlMessage
{
    /// <summary>
    /// Caps each of the two level lists; a list of five or more entries is refused outright rather
    /// than trimmed, before any entry is looked at.
    /// </summary>
    private const int MaximumElements = 4;

    /// <summary>The message's number on the wire.</summary>
    public static ushort Kind => 41;

#pragma warning disable SA1117
    /// <summary>Checks the level tokens, the input and the last test, and keeps only the known entries of the two level lists.</summary>
    /// <remarks>An entry of <c>unavailable</c> or <c>notes</c> whose level or reason or note is unknown is dropped from the message rather than refused, and listed as dropped.</remarks>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // Level and Recommended are only checked, never rewritten, so an unknown token here
        // refuses the whole message instead of being dropped.
        FieldCheck.Token(Level, QualityLevel.All, "level", string.Empty);
        FieldCheck.Token(Recommended, QualityLevel.All, "recommended", string.Empty);
        // The copy keeps Sound, Microphone, Camera, Keyboard and PlainPencil exactly as received;
        // only the fields below are replaced.
        return this with
        {
            Input = check.Recognised(Input, InputReadiness.All, "needsPermission", "input", string.Empty),
            LastTest = LastTest?.Checked(check),
            Unavailable = Known(Unavailable, "unavailable", check,
                restriction => IsLevel(restriction.Level) && QualityRestriction.All.Contains(restriction.Reason)),
            Notes = Known(Notes, "notes", check,
                note => IsLevel(note.Level) && QualityNote.All.Contains(note.Note)),
        };
    }
#pragma warning restore SA1117

    /// <summary>
    /// An entry must pass both its level and its reason or note to be kept; failing either drops
    /// the whole entry.
    /// </summary>
    private static bool IsLevel(string level) => QualityLevel.All.Contains(level);

    /// <summary>A list whose every entry is known, each unknown one dropped from the message and listed.</summary>
    /// <remarks>Each dropped entry is listed as <c>key[index]</c>, indexed from zero.</remarks>
    private static T[]? Known<T>(T[]? elements, string key, FieldCheck check, Func<T, bool> isKnown)
    {
        // An absent list stays absent rather than becoming empty, so a later reader can still tell
        // a missing field from one sent with no entries.
        if (elements is null)
        {
            return null;
        }

        // The length is checked against the full list, so dropped entries still count toward the
        // limit.
        FieldCheck.Within(elements.Length, 0, MaximumElements, key);
        var kept = new List<T>(elements.Length);
        for (var index = 0; index < elements.Length; index++)
        {
            if (isKnown(elements[index]))
            {
                kept.Add(elements[index]);
            }
            else
            {
                // The index is the entry's position in the received list, not in the kept one;
                // with entries 0 and 2 unknown, "notes[0]" and "notes[2]" are listed and one entry
                // remains.
                check.Listed.Add($"{key}[{index}]");
            }
        }

        // If every entry is unknown, the result is an empty array, not null.
        return [.. kept];
    }
}
