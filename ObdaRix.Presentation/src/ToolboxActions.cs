using System.Collections.Generic;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// Everything the toolbox page can ask of the app: the state of the window shortcuts, the display
/// and sign-in screen settings, and the files, screenshot, trial and workspace actions.
/// </summary>
public sealed record ToolboxActions(
    System.Func<WindowShortcutRow, ShortcutRowState> State,
    System.Action<WindowShortcutRow, bool> SetOn,
    System.Func<WindowShortcutRow, ShortcutModifiers, bool> SetModifiers,
    System.Action<IReadOnlyCollection<WindowShortcutRow>> RestoreDefaults,
    System.Action SettingsWereReset,
    System.Func<bool> SleepsAndWakesDisplays,
    System.Action<bool> SetSleepsAndWakesDisplays,
    System.Func<bool> ShowsSignInScreen,
    System.Action<bool> SetShowsSignInScreen,
    System.Func<bool> IsHostUnavailable,
    System.Action CheckHost,
    FilesActions Files,
    ScreenshotSettingsActions Screenshots,
    ToolTrials Trials,
    WorkspacesActions Workspaces)
{
    /// <summary>
    /// The group built over the application's features. The trials come from the Pro page, which
    /// records its own use.
    /// </summary>
    public static ToolboxActions Of(WindowFeatures windows, WorkspacesActions workspaces, SmartPower power,
        ComputerSessions sessions, ComputerFiles files, ScreenshotFeature screenshots) => new(
        State: windows.State,
        SetOn: windows.SetOn,
        SetModifiers: windows.SetModifiers,
        RestoreDefaults: windows.RestoreDefaults,
        SettingsWereReset: windows.SettingsWereReset,
        SleepsAndWakesDisplays: () => power.IsOn,
        SetSleepsAndWakesDisplays: power.SetOn,
        ShowsSignInScreen: () => sessions.ShowsSignInScreen,
        SetShowsSignInScreen: sessions.SetShowsSignInScreen,
        IsHostUnavailable: () => sessions.IsHostUnavailable,
        CheckHost: sessions.CheckHost,
        Files: FilesActions.Of(files),
        Screenshots: ScreenshotSettingsActions.Of(screenshots),
        Trials: new ToolTrials(
            display => windows.TogglePictureInPicture(display, fromProPage: true),
            display => windows.ToggleControl(display, fromProPage: true)),
        Workspaces: workspaces);
}
