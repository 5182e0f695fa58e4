using System.Runtime.CompilerServices;

namespace ObdaRix.Wire;

/// <summary>
/// A pen sample carried by <see cref="PenEvents"/>. X/Y are clamped to the display's
/// 0..1 frame in micro units; pressure and tilt are kept only on phases that carry the
/// stylus, and the tool only on <c>enter</c>.
/// </summary>
public sealed record PenSample(
    string Phase, long X, long Y, long Time,
    long? Pressure = null, long? Altitude = null, long? Azimuth = null,
    long? Roll = null, string? Tool = null)
    : ISample<PenSample>
{
    /// <summary>
    /// The widest altitude: perpendicular, in microradians.
    /// </summary>
    private const long PerpendicularMicroradians = 1_570_796;

    /// <summary>A full turn of a tilt bearing or roll, in microradians.</summary>
    private const long TurnMicroradians = 6_283_185;

    /// <summary>
    /// Phase is checked first, because whether stylus fields are kept and whether a tool is
    /// required both depend on it.
    /// </summary>
    PenSample ISample<PenSample>.Checked(FieldCheck check, string prefix)
    {
        FieldCheck.Token(Phase, PenPhase.All, "phase", prefix);
        // Time must be non-negative and is rejected, not clamped, when it is out of range.
        FieldCheck.Within(Time, 0L, Int64.MaxValue, "time", prefix);
        // Stylus fields are clamped only on phases that carry the stylus and dropped on all
        // others. An altitude of 2,000,000 becomes 1,570,796. On enter, a missing tool throws
        // rather than being dropped.
        var carriesStylus = PenPhase.CarriesStylus(Phase);
        // Out-of-range positions are clamped, never rejected.
        return this with
        {
            X = check.Clamp(X, 0, Millionths.Whole, "x", prefix),
            Y = check.Clamp(Y, 0, Millionths.Whole, "y", prefix),
            Pressure = carriesStylus ? check.Clamp(Pressure, 0, Millionths.Whole, "pressure", prefix)
                : check.Dropped(Pressure, "pressure", prefix),
            Altitude = carriesStylus ? check.Clamp(Altitude, 0, PerpendicularMicroradians, "altitude", prefix)
                : check.Dropped(Altitude, "altitude", prefix),
            Azimuth = carriesStylus ? check.Clamp(Azimuth, -TurnMicroradians, TurnMicroradians, "azimuth", prefix)
                : check.Dropped(Azimuth, "azimuth", prefix),
            Roll = carriesStylus ? check.Clamp(Roll, -TurnMicroradians, TurnMicroradians, "roll", prefix)
                : check.Dropped(Roll, "roll", prefix),
            Tool = Phase == PenPhase.Enter ? FieldCheck.Token(Tool ?? throw new FieldFault(ControlFault.InvalidField, prefix + "tool"), PenTool.All, "tool", prefix)
                : check.Dropped(Tool, "tool", prefix)
        };
    }
}

/// <summary>The carrier message: a batch of <see cref="PenSample"/>, in order.</summary>
public sealed record PenEvents(PenSample[] Samples) : IControlMessage
{
    /// <summary>The message kind on the wire.</summary>
    public static ushort Kind => 40;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        check.Samples(Samples);
        return this;
    }
}
