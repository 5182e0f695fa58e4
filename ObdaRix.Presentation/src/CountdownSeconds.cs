/*
 * Counts down whole seconds before a screenshot. The constructor shows the starting number and
 * watches for Escape, posting a callback that calls cancelled only if the count has not stopped.
 * Each Tick decrements the count and shows it; at zero it stops and calls finished instead. Stop
 * disposes the Escape watch once.
 */
using ObdaRix.Application;

namespace ObdaRix.Presentation;

/// <summary>The count before a screenshot is taken: the number, and Escape before it ends.</summary>
internal sealed class CountdownSeconds
{
    private readonly Action<int> show;
    private readonly Action finished;
    private readonly IDisposable escape;
    private bool isStopped;

    public CountdownSeconds(int seconds, ScreenshotFeature feature, Func<Action, bool> post,
        Action<int> show, Action finished, Action cancelled)
    {
        Remaining = seconds;
        this.show = show;
        this.finished = finished;
        show(seconds);

        escape = feature.WatchEscape(() => post(() =>
        {
            if (!isStopped)
            {
                cancelled();
            }
        }));
    }

    public int Remaining { get; private set; }

    public void Tick()
    {
        if (isStopped)
        {
            return;
        }

        Remaining--;
        // For example, from 3 the constructor shows 3 and the ticks show 2 and 1. The third tick
        // reaches 0, stops the count and calls finished without showing a number.
        if (Remaining == 0)
        {
            Stop();
            finished();
        }
        else
        {
            show(Remaining);
        }
    }

    public void Stop()
    {
        if (!isStopped)
        {
            isStopped = true;
            escape.Dispose();
        }
    }
}
