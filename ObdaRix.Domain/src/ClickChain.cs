namespace ObdaRix.Domain;

/// <summary>
/// Counts successive presses into a multi-click gesture: a press joins the chain only when the previous press was
/// released near it and the new press follows that release within the given interval, at a position within the
/// given radius.
/// </summary>
/// <remarks>Pure: the clock is injected.</remarks>
public sealed class ClickChain
{
    /// <summary>Where the last press went down, in desktop points. None until a press lands and after a cancel.</summary>
    private DesktopPosition? lastPress;

    /// <summary>When the last release happened. None until a press's release lands and after each press.</summary>
    private MonotonicInstant? lastRelease;

    /// <summary>How many successive presses the current chain has counted.</summary>
    private int count;

    /// <summary>
    /// A press lands. Joins the last press into a chain when its release landed close enough, in space and in time,
    /// and starts the count over otherwise. Returns the length of the chain, which is <c>1</c> for the first press.
    /// </summary>
    public int Press(DesktopPosition position, MonotonicInstant time, TimeSpan interval, double radius)
    {
        // A negative gap means the clock went backwards relative to the release; such a press
        // starts a new chain instead of joining.
        bool joins = lastRelease is { } released && time - released >= TimeSpan.Zero
            && time - released <= interval;
        bool near = lastPress is { } previous && previous.DistanceTo(position) <= radius;
        // Both conditions must hold; a press that fails either resets the count to 1 rather than
        // 0, since it is itself the first of a new chain.
        count = joins && near ? count + 1 : 1;
        lastPress = position;
        // Clearing the release means a second press without an intervening release can never join.
        lastRelease = null;

        return count;
    }

    /// <summary>
    /// The current press is released. A release counts only when it landed within <paramref name="radius"/> of where
    /// that press did; releases before the first press establish nothing.
    /// </summary>
    public void Release(DesktopPosition position, MonotonicInstant time, double radius)
        => lastRelease = lastPress is { } pressed && pressed.DistanceTo(position) <= radius ? time : null;

    /// <summary>Ends the chain, so that the next press starts it over.</summary>
    public void Cancel()
    {
        // Clearing the press as well makes the next release establish nothing until a press lands.
        lastPress = null;
        lastRelease = null;
        count = 0;
    }
}
