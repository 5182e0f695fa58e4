namespace ObdaRix.Domain;

/// <summary>
/// Decides which mode a stroke runs under. A stroke's mode is fixed when it begins and kept until it ends; outside
/// a stroke the mode follows whether Pro is allowed.
/// </summary>
public sealed class PencilModeLatch
{
    /// <summary>
    /// The current stroke's mode, set only while a stroke runs: <c>null</c> means nothing is being drawn.
    /// </summary>
    private PencilMode? stroke;

    /// <summary>Whether Pro is currently allowed.</summary>
    private bool isProAllowed;

    /// <summary>
    /// The current stroke's mode; while no stroke runs, <see cref="PencilMode.Full"/> when Pro is allowed and
    /// <see cref="PencilMode.Plain"/> otherwise.
    /// </summary>
    public PencilMode Mode => stroke ?? (isProAllowed ? PencilMode.Full : PencilMode.Plain);

    /// <summary>A stroke begins: its mode is fixed for its whole life, by whether Pro is allowed.</summary>
    public PencilMode Down()
    {
        // Fixed here so a Pro change mid-stroke cannot switch the stroke's mode.
        stroke = isProAllowed ? PencilMode.Full : PencilMode.Plain;
        return stroke.Value;
    }

    /// <summary>
    /// The stroke ends. Returns the mode it ran under, and the latch no longer holds a stroke.
    /// </summary>
    public PencilMode End()
    {
        // Read before clearing: with no stroke running this returns the mode Pro currently
        // implies.
        PencilMode mode = Mode;
        stroke = null;
        return mode;
    }

    /// <summary>
    /// Records whether Pro is allowed. Returns <c>true</c> when Pro was lost while no stroke runs; a running stroke
    /// keeps its mode until it ends, and gaining Pro returns <c>false</c>.
    /// </summary>
    public bool ProChanged(bool allowed)
    {
        // Only a loss outside a stroke is reported; a loss during a stroke is applied silently,
        // and End then reports the plain mode the next stroke will take.
        bool lost = isProAllowed && !allowed && stroke == null;
        isProAllowed = allowed;

        return lost;
    }
}
