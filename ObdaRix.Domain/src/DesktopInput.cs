namespace ObdaRix.Domain;

// Where a desktop event is headed: the event to forward, whether capture ends, and an
// optional gesture press.
public readonly record struct DesktopRoute(DesktopInputEvent? Event, bool Ends = false, DesktopGesturePress? Gesture = null)
{
    public static readonly DesktopRoute Dropped = new(null);
    public static readonly DesktopRoute End = new(null, Ends: true);
}

public static class DesktopInputBatches
{
    public const int MaximumSamples = 64;

    public const long MaximumDelta = 10_000_000;

    // Adjacent Move samples are folded into one, with clamped deltas, and the result is
    // split into chunks of at most MaximumSamples events.
    public static IEnumerable<IReadOnlyList<DesktopInputEvent>> Of(IEnumerable<DesktopInputEvent> waiting)
        => Merged(waiting).Chunk(MaximumSamples);

    private static List<DesktopInputEvent> Merged(IEnumerable<DesktopInputEvent> waiting)
    {
        List<DesktopInputEvent> merged = [];

        foreach (DesktopInputEvent input in waiting)
        {
            if (input is DesktopInputEvent.Move { } move &&
                merged.Count > 0 &&
                merged[^1] is DesktopInputEvent.Move { } previous)
            {
                // Two moves of 7,000,000 each fold into 10,000,000, not 14,000,000, so the excess
                // is lost rather than carried.
                merged[^1] = new DesktopInputEvent.Move(Clamped(previous.Dx + move.Dx), Clamped(previous.Dy + move.Dy));
                continue;
            }

            // Any non-move event ends the run, so moves on either side of a click stay separate.
            merged.Add(input);
        }

        return merged;
    }

    private static long Clamped(long delta) => Math.Clamp(delta, -MaximumDelta, MaximumDelta);
}
