namespace ObdaRix.Application;

/// <summary>
/// All the devices and adapters the screenshots feature needs, passed to
/// the screenshots feature as one argument.
/// </summary>
/// <param name="Keys">The capture hot keys.</param>
/// <param name="Freezer">The screen freezer.</param>
/// <param name="Chrome">The target-frame lookup and the chrome's windows.</param>
/// <param name="Text">The text recogniser.</param>
/// <param name="Writer">The capture output writer.</param>
/// <param name="Cursors">The pointer cursors.</param>
/// <param name="Escape">The capture Escape key.</param>
/// <param name="DisplayScreens">The desktop's displays and their bounds.</param>
/// <param name="Settings">The settings store the feature's choices read and save through.</param>
/// <param name="Clock">The clock the feature waits with.</param>
/// <param name="Analytics">The activity counters the feature counts a capture in.</param>
/// <param name="Log">The session log the feature records its diagnostics in.</param>
public sealed record ScreenshotPorts(
    ICaptureHotKeys Keys,
    IScreenFreezer Freezer,
    IChromeWindows Chrome,
    ITextRecognizer Text,
    IPictureWriter Writer,
    IPointerCursors Cursors,
    IEscapeKey Escape,
    Func<IReadOnlyList<DisplayScreen>> DisplayScreens,
    ISettingsStore Settings,
    IClock Clock,
    IAnalyticsRecorder Analytics,
    ILog Log);
