/*
 * Validates a batch of input events before use. Each sample is checked according to its Event,
 * then its time is range-checked and its modifier list filtered. Desktop-style events are checked
 * through a DesktopSample, and the checked values are copied onto a fresh sample built by
 * Carrying. A null result from a check means no sample is returned.
 */
namespace ObdaRix.Wire;

/// <summary>Keyboard and mouse events carried from a viewer to the host.</summary>
public sealed partial record KeyboardMouseSample(string Event, long? X = null, long? Y = null,
                                                 string? Button = null, string? Unit = null,
                                                 long? Dx = null, long? Dy = null, string? Phase = null,
                                                 string? Momentum = null, long? Delta = null,
                                                 long? Usage = null, string[]? Modifiers = null,
                                                 long? Time = null)
{
    internal KeyboardMouseSample? Checked(FieldCheck check, string prefix)
    {
        // "point" and "magnify" have their own checks; every other event, key events included,
        // goes through Desktop.
        var sample = Event switch
        {
            "point" => Point(check, prefix),
            "magnify" => Pinch(check, prefix),
            _ => Desktop(check, prefix),
        };
        FieldCheck.Within(sample?.Time, 0, long.MaxValue, "time", prefix);
        // Key events keep the modifiers their desktop check returned, while other events get this
        // sample's original Modifiers filtered by KeyModifier.Known.
        return sample is null || IsKey ? sample : sample with { Modifiers = KeyModifier.Known(Modifiers, check, prefix) };
    }

    private bool IsKey => Event is "keyDown" or "keyUp";

    private KeyboardMouseSample? Desktop(FieldCheck check, string prefix)
    {
        // Modifiers are passed only for keyDown and keyUp, so only those events have their
        // modifiers checked here.
        var changed = new DesktopSample(Event, Button, Unit, Dx, Dy, Phase, Momentum, Usage,
            IsKey ? Modifiers : null).Checked(check, prefix);
        // The names listed here go to check.Carrying, and the with block then overwrites those
        // fields with the checked DesktopSample values.
        return changed is null ? null : Carrying(check, prefix, "button", "unit", "dx", "dy", "phase",
            "momentum", "usage") with
        {
            Button = changed.Button,
            Unit = changed.Unit,
            Dx = changed.Dx,
            Dy = changed.Dy,
            Phase = changed.Phase,
            Momentum = changed.Momentum,
            Usage = changed.Usage,
            Modifiers = changed.Modifiers,
        };
    }

    private KeyboardMouseSample Carrying(FieldCheck check, string prefix, params string[] carried)
    {
        var keys = check.Carrying(prefix, carried);
        // Modifiers and Time pass through unchanged because Checked handles them itself.
        return new KeyboardMouseSample(Event, keys.Kept(X, "x"), keys.Kept(Y, "y"),
            keys.Kept(Button, "button"), keys.Kept(Unit, "unit"), keys.Kept(Dx, "dx"), keys.Kept(Dy, "dy"),
            keys.Kept(Phase, "phase"), keys.Kept(Momentum, "momentum"), keys.Kept(Delta, "delta"),
            keys.Kept(Usage, "usage"), Modifiers, Time);
    }
}

/// <summary>A batch of input events.</summary>
public sealed record KeyboardMouseInput(KeyboardMouseSample[] Samples) : IControlMessage
{
    public static ushort Kind => 56;

    /// <summary>
    /// Each sample is checked through check.Skippable, using the field check and prefix it
    /// supplies.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check) => new KeyboardMouseInput(
        check.Skippable(Samples, (sample, fields, prefix) => sample.Checked(fields, prefix)));
}
