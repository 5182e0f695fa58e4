using ObdaRix.Domain;

namespace ObdaRix.Application;

// The monotonic domain's useful part: when a client stamps its own clock
// backwards, its later motion takes the place of the earlier instead of being
// rejected. One ordering covers every session.
internal sealed class InputTimeline
{
    private MonotonicInstant? latest;

    public MonotonicInstant Place(MonotonicInstant time)
    {
        // A time earlier than the latest accepted one is raised to it, so for example 10 then 7
        // gives 10 and 10, never going back.
        MonotonicInstant accepted = latest is { } after && after > time ? after : time;
        latest = accepted;
        return accepted;
    }
}
