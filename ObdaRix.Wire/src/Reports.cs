using System;
using System.Text.Json.Serialization;

namespace ObdaRix.Wire;

/// <summary>
/// What was measured over the last <c>Window</c> microseconds, and where the time went.
/// Values are nullable: an absent field is absent, not zero.
/// </summary>
public sealed record StatisticsReport(
    long? Window = null,
    long? Frames = null,
    long? Bytes = null,
    Distribution? CaptureToEnqueue = null,
    Distribution? DisplayToEnqueue = null,
    Distribution? CaptureToRefresh = null,
    Distribution? Wire = null,
    Distribution? Assembly = null,
    Distribution? Copy = null,
    Distribution? Enqueue = null,
    Distribution? Interval = null,
    long? Stalls = null,
    long? Hitches = null,
    long? RoundTrip = null,
    bool? ClockAligned = null,
    long? ClockUncertainty = null,
    long? CursorPositions = null,
    long? Flushes = null,
    long? RefusedFrames = null,
    long? UnshownFrames = null,
    SoundStatistics? Sound = null) : IControlMessage
{
    public static ushort Kind => 12;
}

/// <summary>Ask the other side to run a speed test.</summary>
public sealed record SpeedTestStart(
    long Test,
    long Stream,
    long Bursts,
    long BurstBytes,
    long BurstSpacing) : IControlMessage
{
    public static ushort Kind => 16;
}

/// <summary>Stop a speed test in progress.</summary>
public sealed record SpeedTestCancel(long Test) : IControlMessage
{
    public static ushort Kind => 17;
}

/// <summary>
/// The result of a speed test.
/// </summary>
/// <remarks>
/// Each entry of <c>Arrivals</c> is three numbers: the burst index and two microsecond clock
/// readings, the second no earlier than the first. At most 4096 entries are accepted;
/// <see cref="IControlMessage.Checked"/> enforces the bounds so an out-of-range report is a
/// protocol fault.
/// </remarks>
public sealed record SpeedTestReport(
    long Test,
    string Outcome,
    long[][] Arrivals) : IControlMessage
{
    public static ushort Kind => 18;

    private const int MostBursts = 4096;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // An empty list passes; more than 4096 entries fail before any entry is inspected.
        FieldCheck.Within(Arrivals.Length, 0, MostBursts, "arrivals");
        for (var i = 0; i < Arrivals.Length; i++)
        {
            var arrival = Arrivals[i];
            var where = $"arrivals[{i}]";
            // Entries are indexed directly below, so a wrong length is refused here, before
            // arrival[0] to arrival[2] are read.
            FieldCheck.Require(arrival.Length == 3, where);
            // The burst index must fit in an unsigned 32-bit value; negatives are refused.
            FieldCheck.Within(arrival[0], 0, uint.MaxValue, where);
            FieldCheck.Within(arrival[1], 0, long.MaxValue, where);
            // Each entry's second clock reading is checked against its own first, so a reading
            // earlier than the first is refused; entries are not compared with one another.
            FieldCheck.Within(arrival[2], arrival[1], long.MaxValue, where);
        }

        // The record is returned with a checked copy of Outcome, so callers use the returned
        // message rather than the original.
        return this with { Outcome = check.Known(Outcome, SpeedTestOutcome.All, "outcome") };
    }
}

/// <summary>
/// A field failure carrying the <see cref="ControlFault"/> the error nack should name.
/// </summary>
internal sealed class FieldFault(ControlFault fault, string path) : Exception(path)
{
    /// <summary>
    /// Carried separately from the message so the nack can name the fault while the path stays the
    /// exception text.
    /// </summary>
    public ControlFault Fault { get; } = fault;
}
