using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>One physical route carrying one stream kind. Every per-attempt fact dies with the attempt:
/// Detach clears the live media and listener; Lost clears the session.</summary>
internal abstract class MediaRoute
{
    public EngineSession? Connection { get; private set; }
    public LinkKind Link { get; private set; }
    public EngineMedia? Media { get; set; }
    public IMediaChannelListener? Listener { get; set; }

    /// <summary>Whether the route's channel ended since the last greeting.</summary>
    private int ends;
    public bool HasReopened => ends > 0;

    /// <summary>Two ends without a greeting between them mark the route as failed.</summary>
    private const int EndsBeforeFailed = 2;
    public bool HasFailed => ends >= EndsBeforeFailed;

    /// <summary>Only the live listener's end detaches the route and counts toward failure.</summary>
    public bool ChannelEnded(IMediaChannelListener end)
    {
        // Ends from an earlier listener are ignored so a stale channel cannot detach or fail the
        // current attempt.
        if (!ReferenceEquals(Listener, end)) return false;
        // Detach runs before counting so a virtual override sees the route as it was when the
        // channel ended.
        Detach();
        ends++;
        return true;
    }

    public virtual void Detach()
    {
        Media = null;
        Listener = null;
    }

    /// <summary>A dial that never reached a greeting marks the route as failed outright.</summary>
    public void DialFailed() => ends = EndsBeforeFailed;

    /// <remarks>ends is not zeroed: only a greeting clears it.</remarks>
    public virtual void Lost() => Connection = null;

    /// <summary>
    /// Records the session and link of the attempt that reached a greeting; only this path resets
    /// the end count, so HasReopened and HasFailed turn false again.
    /// </summary>
    protected void Greeted(EngineSession connection, LinkKind link)
    {
        Connection = connection;
        Link = link;
        ends = 0; // a greeting clears the failure count
    }
}
