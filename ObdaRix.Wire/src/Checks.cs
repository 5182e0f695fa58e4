namespace ObdaRix.Wire;

// The field checks the messages call and the first commit does not hold.

internal sealed partial class FieldCheck
{
    /// <summary>Every sample of a batch checked in place, in order: 1 to 64 samples, <see
    /// cref="ControlFault.OutOfRange"/> outside it.</summary>
    public void Samples<T>(T[] samples) where T : ISample<T>
    {
        Within(samples.Length, 1, MaximumSamples, "samples");
        for (var index = 0; index < samples.Length; index++)
            samples[index] = samples[index].Checked(this, SamplePrefixes[index]);
    }

    /// <summary>A word no vocabulary of this build names: <see
    /// cref="ControlFault.UnsupportedValue"/>, with <paramref name="stated"/> as the detail.</summary>
    public string Unrecognised(string key, string stated)
        => throw new FieldFault(ControlFault.UnsupportedValue, stated);

    /// <summary>Lists a field the event does not carry when the sample has it.</summary>
    public void Absent<T>(T? value, string key, string stated)
    {
        if (value is not null)
            Listed.Add($"{key} ({stated})");
    }

    /// <summary><see cref="ControlFault.InvalidField"/> when a field the event calls for is
    /// missing.</summary>
    public static void Required<T>(T? value, string key, string stated)
    {
        if (value is null)
            throw new FieldFault(ControlFault.InvalidField, $"{key} ({stated})");
    }
}

public sealed partial record KeySample
{
    /// <summary>The fields every key sample carries whatever its event: the time may not be
    /// negative.</summary>
    private KeySample EveryField(FieldCheck check, string prefix)
    {
        FieldCheck.Within(Time, 0, long.MaxValue, "time", prefix);
        return this;
    }
}

public sealed partial record DesktopSample
{
    /// <summary>The sample as it is replayed, or <see langword="null"/> when its event, button or
    /// unit is one this build does not know: dropped and listed, the rest of the batch goes on.
    /// Each event keeps only the fields it carries.</summary>
    internal DesktopSample? Checked(FieldCheck check, string prefix)
    {
        switch (check.Known(Event, DesktopEvent.All, "event", prefix))
        {
            case DesktopEvent.Move:
                return Carrying(check, prefix, "dx", "dy") with
                {
                    Dx = Delta(Dx, "dx", check, prefix),
                    Dy = Delta(Dy, "dy", check, prefix),
                };
            case DesktopEvent.Down or DesktopEvent.Up:
                FieldCheck.Require(Button is not null, "button", prefix);
                return check.Known(Button, MouseButton.All, "button", prefix) is null
                    ? null
                    : Carrying(check, prefix, "button");
            case DesktopEvent.Scroll:
                if (Unit is not null && check.Known(Unit, ScrollUnit.All, "unit", prefix) is null)
                    return null;
                return Carrying(check, prefix, "unit", "dx", "dy", "phase", "momentum") with
                {
                    Dx = check.Clamp(Dx, -MaximumDelta, MaximumDelta, "dx", prefix),
                    Dy = check.Clamp(Dy, -MaximumDelta, MaximumDelta, "dy", prefix),
                    Phase = check.Known(Phase, GesturePhase.All, "phase", prefix),
                    Momentum = check.Known(Momentum, DesktopMomentum.All, "momentum", prefix),
                };
            case DesktopEvent.KeyDown or DesktopEvent.KeyUp:
                FieldCheck.Require(Usage.HasValue, "usage", prefix);
                FieldCheck.Within(Usage, 0, 0xFFFF, "usage", prefix);
                return Carrying(check, prefix, "usage", "modifiers") with
                {
                    Modifiers = KeyModifier.Known(Modifiers, check, prefix),
                };
            default:
                return null;
        }
    }
}

public sealed partial record KeyboardMouseSample
{
    /// <summary>A pointer placed on the display: both coordinates, clamped to it.</summary>
    private KeyboardMouseSample Point(FieldCheck check, string prefix)
    {
        FieldCheck.Require(X.HasValue, "x", prefix);
        FieldCheck.Paired(X, Y, "x", "y", prefix);
        return Carrying(check, prefix, "x", "y") with
        {
            X = check.Clamp(X, 0, Millionths.Whole, "x", prefix),
            Y = check.Clamp(Y, 0, Millionths.Whole, "y", prefix),
        };
    }

    /// <summary>A trackpad pinch: its phase and step, and the point it centres on when given;
    /// an unknown phase drops the sample.</summary>
    private KeyboardMouseSample? Pinch(FieldCheck check, string prefix)
    {
        FieldCheck.Require(Phase is not null, "phase", prefix);
        FieldCheck.Require(Delta.HasValue, "delta", prefix);
        FieldCheck.Paired(X, Y, "x", "y", prefix);
        if (check.Known(Phase, GesturePhase.All, "phase", prefix) is null)
            return null;
        return Carrying(check, prefix, "x", "y", "phase", "delta") with
        {
            Delta = check.Clamp(Delta, -Millionths.Whole, Millionths.Whole, "delta", prefix),
            X = check.Clamp(X, 0, Millionths.Whole, "x", prefix),
            Y = check.Clamp(Y, 0, Millionths.Whole, "y", prefix),
        };
    }
}

public sealed partial record FormatOffer
{
    /// <summary>A tiled offer: the tile count at least one, an unknown compression read as
    /// <see cref="TileCompression.Unrecognised"/>, and a compose rate kept only on a layer-and-full
    /// pairing.</summary>
    internal FormatOffer CheckedTiles(FieldCheck check, string where) => this with
    {
        Tile = check.Clamp(Tile, 1, long.MaxValue, "tile", where),
        Compression = check.Recognised(Compression, TileCompression.All, TileCompression.Unrecognised, "compression", where),
        ComposeRate = Layer is true && Full is true
            ? check.Clamp(ComposeRate, 1, long.MaxValue, "composeRate", where)
            : check.Dropped(ComposeRate, "composeRate", where),
    };
}

public sealed partial record FileItem
{
    /// <summary>One listed item: a known kind, a valid name and a well-formed version.</summary>
    internal FileItem Checked(FieldCheck check, string prefix)
    {
        FieldCheck.Token(Kind, FileItemKind.All, "kind", prefix);
        FilesLimits.Name(Name, "name", prefix);
        FilesLimits.Version(Version, "version", prefix);
        return this;
    }
}
