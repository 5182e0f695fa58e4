namespace ObdaRix.Domain;

/// <summary>
/// What the window keeps about its last answer for one display: the last
/// finished result and, when a check was interrupted, why, together with the
/// stream that was showing at the time. The state is built fresh from those
/// facts on every read.
/// </summary>
public sealed class SmoothnessRecord
{
    private SmoothnessInterruption? note;
    private SmoothnessStream? noteStream;

    public FinishedSmoothness? Last { get; private set; }

    /// <summary>
    /// An interruption outranks a finished answer, so a later interrupted check hides the older
    /// result until it is cleared.
    /// </summary>
    public SmoothnessCheckState State =>
        note is { } interruption ? new SmoothnessCheckState.Interrupted(interruption) :
        Last is { } finished ? new SmoothnessCheckState.Finished(finished.Result, finished.Id) :
        SmoothnessCheckState.NotChecked;

    public void Finished(FinishedSmoothness finished)
    {
        Last = finished;
        // A newer answer replaces any interruption noted before it; the stream noted with it is
        // left but unused once the note is null.
        note = null;
    }

    /// <summary>A check ending some other way is noted along with the stream that was showing.</summary>
    public void Interrupted(SmoothnessInterruption interruption, SmoothnessStream showing)
    {
        note = interruption;
        noteStream = showing;
    }

    /// <summary>Starting again sets aside what an interrupted check explained, so the window goes back to saying nothing until something finishes.</summary>
    public void CheckStarted() => note = null;

    /// <summary>
    /// An answer or interruption made on a stream the window no longer shows
    /// is set aside. The answer survives when the window still shows the
    /// stream it came from.
    /// </summary>
    public void StreamShown(SmoothnessStream? current)
    {
        // With no stream showing, both the answer and the note are kept rather than cleared.
        if (current is null)
        {
            return;
        }

        // Streams compare by value here, so an equal stream shown again keeps the answer.
        if (Last is not null && Last.Result.Stream != current)
        {
            Last = null;
        }

        if (note is not null && noteStream != current)
        {
            note = null;
        }
    }
}
