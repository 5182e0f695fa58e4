/*
 * Checks one keyboard sample against the rules for its event, and carries a batch of samples as a
 * control message. KeySample's Checked checks usage's range, replaces an unrecognised event
 * through check.Unrecognised, and otherwise requires usage for down and up, or forbids usage and
 * requires bounded text for text. Every path ends by filtering modifiers through
 * KeyModifier.Known. KeyEvents passes its samples to check.Samples.
 */
using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>A key going down, coming up, or arriving as text.</summary>
public sealed partial record KeySample(string Event, long? Usage, string[]? Modifiers,
                               string? Text, long Time) : ISample<KeySample>
{
    /// <summary>What secure text the host lets through, in UTF-8 bytes.</summary>
    private const int MaximumTextBytes = 256;

    KeySample ISample<KeySample>.Checked(FieldCheck check, string prefix)
    {
        FieldCheck.Within(Usage, 0, 0xFFFF, "usage", prefix);

        // The message is built before the event is tested, so it is ready to hand to Unrecognised.
        string stated = Event.Equals(KeyEvent.Text)
            ? $"{prefix}event is \"text\" for a sample that is not a {KeyEvent.Text} sample"
            : $"{prefix}event is {JsonString.Quote(Event)}";

        // An unrecognised event skips the usage and text rules below, but its modifiers are still
        // filtered.
        if (!Array.Exists(KeyEvent.All, Event.Equals))
            return EveryField(check, prefix) with
            {
                Event = check.Unrecognised($"{prefix}event", stated),
                Modifiers = KeyModifier.Known(Modifiers, check, prefix)
            };

        switch (Event)
        {
            case KeyEvent.Down:
            case KeyEvent.Up:
                FieldCheck.Required(Usage, $"{prefix}usage", $"{prefix}event is {Event}");
                break;

            // Only text reaches here, since the test above admits just down, up and text.
            default:
                check.Absent(Usage, $"{prefix}usage", $"{prefix}event is {Event}");
                FieldCheck.Required(Text, $"{prefix}text", $"{prefix}event is text");
                // The limit counts UTF-8 bytes, so 100 three-byte characters, at 300 bytes, exceed
                // 256.
                FieldCheck.Bytes(Text, MaximumTextBytes, $"{prefix}text");
                break;
        }

        return EveryField(check, prefix) with
        {
            Modifiers = KeyModifier.Known(Modifiers, check, prefix)
        };
    }
}

/// <summary>Each key, in the order the host saw them.</summary>
public sealed record KeyEvents([property: JsonPropertyName("keyboardEvents")] KeySample[] Samples)
    : IControlMessage
{
    /// <inheritdoc />
    public static ushort Kind => 44;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // The samples are checked in place, so the record is returned as it is.
        check.Samples(Samples);
        return this;
    }
}
