/*
 * Keeps at most one pattern window open, and a null pattern closes it. A pattern with the same
 * display and run keeps the existing window, which is only activated again when Raise changes; any
 * other pattern replaces the old window. The actions are told when the pattern is shown, when it
 * is unavailable, and when the window stops it.
 */
using ObdaRix.Application;

namespace ObdaRix.Presentation;

// Puts the smoothness pattern on the chosen screen and keeps it there while it is shown.
internal sealed class SmoothnessPatternPresenter(Words words, SmoothnessActions actions)
{
    private SmoothnessPattern? current;
    private SmoothnessPatternWindow? window;

    public void Show(SmoothnessPattern? pattern)
    {
        if (pattern is null) { Close(); return; }
        var shown = current;
        if (shown is not null && shown.Display == pattern.Display && shown.Run == pattern.Run)
        {
            if (pattern.Raise != shown.Raise) window?.Activate();
            current = pattern;
            return;
        }

        Close();
        current = pattern;
        var opened = new SmoothnessPatternWindow(words, pattern.Screen, () => actions.Stop(pattern.Display, pattern.Run));
        WindowSetup.WhenClosed(opened, () => {
            // Skips windows that were already replaced or closed here, so only the closing of the
            // live window itself stops the run.
            if (!ReferenceEquals(window, opened)) return;
            window = null;
            actions.Stop(pattern.Display, pattern.Run);
        });
        window = opened;
        opened.LeftScreen += () => {
            if (!ReferenceEquals(window, opened)) return;
            Unavailable(pattern);
        };
        opened.Activate();
        // Reports the pattern as unavailable if activation left the window off the target screen.
        if (!opened.IsOn(pattern.Screen)) { Unavailable(pattern); return; }
        actions.PatternShown(pattern.Display, pattern.Run);
        opened.FollowScreen();
    }

    public void Close() { current = null; CloseWindow(); }

    private void Unavailable(SmoothnessPattern pattern) { CloseWindow(); actions.PatternUnavailable(pattern.Display, pattern.Run); }

    private void CloseWindow() { var close = window; window = null; close?.Close(); }
}
