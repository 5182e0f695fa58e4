using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// The actions on the screenshot settings card, one per line. The capability is SHARED with
/// the workspace; <see cref="Of"/> is where the card's lines are wired, so a change to
/// <see cref="ScreenshotFeature"/>'s surface breaks the build here rather than silently
/// elsewhere. No window type leaks in: it names features and Application types only.
/// </summary>
public sealed record ScreenshotSettingsActions(
    Func<ScreenshotsState> State,
    Action<bool> SetOn,
    Func<CaptureAction, CaptureShortcut?, CaptureShortcutRefusal?> SetShortcut,
    Action RestoreDefaults,
    Action SettingsWereReset,
    Action<bool> SetKeyBoxRecording,
    Action<string> SetSaveFolder,
    Action<AfterCapture> SetAfterCapture,
    Action<bool> SetShowsPointer,
    Action<bool> SetShowsLoupe,
    Action CaptureArea,
    Action RecordScreen)
{
    /// <summary>
    /// The card's two capture buttons pass a null monitor, so the capture is not tied to one
    /// screen; every other line forwards the feature member unchanged, and State reads the feature
    /// on each call rather than once.
    /// </summary>
    public static ScreenshotSettingsActions Of(ScreenshotFeature feature) => new(
        State: () => feature.State,
        SetOn: feature.SetOn,
        SetShortcut: feature.SetShortcut,
        RestoreDefaults: feature.RestoreDefaults,
        SettingsWereReset: feature.SettingsWereReset,
        SetKeyBoxRecording: feature.SetKeyBoxRecording,
        SetSaveFolder: feature.SetSaveFolder,
        SetAfterCapture: feature.SetAfterCapture,
        SetShowsPointer: feature.SetShowsPointer,
        SetShowsLoupe: feature.SetShowsLoupe,
        CaptureArea: () => feature.Capture(CaptureAction.CaptureArea, null),
        RecordScreen: () => feature.Capture(CaptureAction.RecordScreen, null));
}
