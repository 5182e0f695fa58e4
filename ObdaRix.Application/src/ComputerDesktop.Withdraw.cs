using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial class ComputerDesktop
{
    /// <summary>
    /// Takes back a start that has not become control: the deadline is dropped, the display is told
    /// control is off, capture stops and nothing captured so far is sent.
    /// </summary>
    private void Withdraw()
    {
        timers.Cancel(DesktopTimer.Answer);
        Tell(false);
        capture.Stop();
        router = null;
        // With router null and the queue empty, any Drain already posted finds nothing to route.
        captured.Clear();
        waiting.Clear();
        step = ControlStep.Idle;
    }
}
