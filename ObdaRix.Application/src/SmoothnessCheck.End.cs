namespace ObdaRix.Application;

internal sealed partial class SmoothnessCheck
{
    /// <summary>
    /// The run is over: its timer is dropped, and once it had begun measuring the overlay is sent
    /// again, now without the measurement holding it up.
    /// </summary>
    private void End(Run current)
    {
        _run = null;
        _timers.Cancel(SessionTimer.Smoothness);
        if (current.Recorder is not null) _showOverlay();
    }
}
