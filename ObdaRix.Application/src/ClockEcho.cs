namespace ObdaRix.Application;

/// <summary>One answered probe: four timestamps, two on each clock.</summary>
internal readonly record struct ClockEcho(long ProbeSent, long ProbeArrived, long ReplySent, long ReplyReceived)
{
    /// <summary>The time on the wire: everything the answer spent anywhere but on the display.</summary>
    public long RoundTrip => ReplyReceived - ProbeSent - (ReplySent - ProbeArrived);

    /// <summary>The outward trip, read across both clocks, so their offset is part of it.</summary>
    public long WayOut => ProbeArrived - ProbeSent;

    /// <summary>
    /// The same instant, two readings apart - half the difference of travel
    /// plus half its error, so it is believed most for the least delayed answer.
    /// </summary>
    public long ComputerMinusDisplay => (ProbeSent - ProbeArrived + (ReplyReceived - ReplySent)) / 2;
}
