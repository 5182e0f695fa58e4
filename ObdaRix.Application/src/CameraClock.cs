using System.Diagnostics.CodeAnalysis;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// The camera's clock, kept by whatever is following one.
/// </summary>
internal sealed class CameraClock
{
    public static readonly TimeSpan ProbeInterval = TimeSpan.FromSeconds(2);

    // The window is the longest round trip worth estimating with: an answer that took as
    // long as the gap to the next probe is a late answer passed off as an early one, and
    // no amount of filtering repairs a wrong assumption.
    private static readonly long LongestRoundTrip = (long)ProbeInterval.TotalNanoseconds;

    private const int Window = 15;

    private readonly Queue<TimeProbe> sent = new();
    private readonly Queue<ClockEcho> samples = new();
    private long nextProbe;

    public long? Offset { get; private set; }

    /// <summary>
    /// The next question to send this link, concerning the instant it is sent at. The
    /// number is how its answer is recognised when it comes back; <see cref="Echoed"/>
    /// refuses anything this no longer holds rather than guessing, because a guess here
    /// is a mix of two clocks.
    /// </summary>
    public TimeProbe Probe(MonotonicInstant now)
    {
        var probe = new TimeProbe(++nextProbe, now.Nanoseconds);
        sent.Enqueue(probe);
        // Keeping only the last fifteen probes bounds memory and makes very late answers
        // unmatchable.
        if (sent.Count > Window)
        {
            sent.Dequeue();
        }
        return probe;
    }

    /// <summary>Was this reply to ours made of moments we can still hold? Only then may it
    /// change the estimate.</summary>
    public bool Echoed(TimeReply reply, MonotonicInstant receivedAt)
    {
        // A reply counts only if both its number and its send time match a probe still held;
        // anything older than the last fifteen probes, or forged, is refused.
        if (!sent.Contains(new TimeProbe(reply.Probe, reply.ProbeSent)))
        {
            return false;
        }

        var sample = new ClockEcho(reply.ProbeSent, reply.Received, reply.Sent, receivedAt.Nanoseconds);
        // A negative round trip means the clocks or the reply disagree with themselves; one at
        // least a probe interval long cannot be told apart from a late answer.
        if (sample.RoundTrip < 0 || sample.RoundTrip >= LongestRoundTrip)
        {
            return false;
        }

        samples.Enqueue(sample);
        if (samples.Count > Window)
        {
            samples.Dequeue();
        }
        // The offset is recomputed from at most the fifteen most recent accepted samples.
        Offset = SpeedTestAnalysis.ComputerMinusDisplay(samples);
        return true;
    }
}
