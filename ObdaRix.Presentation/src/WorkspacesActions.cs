using System.Collections.Generic;
using ShortcutRowState = ObdaRix.Application.ShortcutRowState;
using StillPicture = ObdaRix.Application.StillPicture;
using WorkspaceSource = ObdaRix.Application.WorkspaceSource;
using ShortcutModifiers = ObdaRix.Domain.ShortcutModifiers;
using SavedApp = ObdaRix.Domain.SavedApp;
using SavedWindow = ObdaRix.Domain.SavedWindow;
using Workspace = ObdaRix.Domain.Workspace;
using WorkspaceNumber = ObdaRix.Domain.WorkspaceNumber;

namespace ObdaRix.Presentation;

// What the menu's workspaces surface can ask and change, grouped in one place
// rather than handed over as sixteen separate lambdas.
//
// The menu window owns one surface, but that is no reason its constructor should
// take every call the surface needs as its own parameter; the group is one idea --
// "the workspaces as the manager sees them" -- so it travels as one value, named at
// the call site instead of by argument order.
public sealed record WorkspacesActions(
    Func<ShortcutRowState> State,
    Action<bool> SetOn,
    Func<ShortcutModifiers, bool> SetModifiers,
    Action RestoreDefault,
    Action SettingsWereReset,
    Func<IReadOnlyList<Workspace>> Saved,
    Func<SavedApp, bool> IsInstalled,
    Func<SavedApp, int, StillPicture> Icon,
    Func<WorkspaceSource, Task<IReadOnlyList<SavedWindow>>> Capture,
    Action<WorkspaceNumber, string, IReadOnlyList<SavedWindow>> Save,
    Action<WorkspaceNumber, string, WorkspaceNumber, IReadOnlyList<SavedWindow>> Edit,
    Action<WorkspaceNumber> Delete,
    Func<WorkspaceNumber, Task> Open,
    Action<WorkspaceNumber> OpenFromMenu,
    Func<nint, Task> MoveHere,
    Action<nint> BringToFront)
{
    // The group built over the application's WorkspaceFeatures; whether an app is installed and
    // its icon are read by the platform and handed in. The settings page opens and captures as
    // Settings, the menu as Menu.
    public static WorkspacesActions Of(ObdaRix.Application.WorkspaceFeatures workspaces,
        Func<SavedApp, bool> isInstalled, Func<SavedApp, int, StillPicture> icon) => new(
        State: () => workspaces.State.Row,
        SetOn: workspaces.SetOn,
        SetModifiers: workspaces.SetModifiers,
        RestoreDefault: workspaces.RestoreDefault,
        SettingsWereReset: workspaces.SettingsWereReset,
        Saved: () => workspaces.State.Workspaces,
        IsInstalled: isInstalled,
        Icon: icon,
        Capture: workspaces.CaptureAsync,
        Save: (number, name, windows) => workspaces.Save(number, name, windows),
        Edit: (number, name, newNumber, windows) => workspaces.Edit(number, name, newNumber, windows),
        Delete: workspaces.Delete,
        Open: number => workspaces.OpenAsync(number, WorkspaceSource.Settings),
        OpenFromMenu: number => _ = workspaces.OpenAsync(number, WorkspaceSource.Menu),
        MoveHere: workspaces.MoveToCurrentDesktopAsync,
        BringToFront: workspaces.BringToFront);
}
