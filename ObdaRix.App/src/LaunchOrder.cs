using ObdaRix.Application;

namespace ObdaRix.App;

/// <summary>
/// The launch's slow steps, run one after another off the interface thread, so the tray icon is
/// there while the graphics cards are still being asked.
/// </summary>
internal sealed class LaunchOrder(ILog log)
{
    /// <summary>
    /// Runs the steps in the order given; one that fails is logged and the next still runs. The task
    /// ends with the last step.
    /// </summary>
    public Task Run(params (string What, Action Step)[] steps) => Task.Run(() =>
    {
        foreach (var (what, step) in steps)
        {
            try
            {
                step();
            }
            catch (Exception failure)
            {
                log.Write(LogLevel.Error, "app", $"At launch, {what} failed: {failure}");
            }
        }
    });
}
