using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>The workspace sheet, opened from the settings list to save the
/// current windows or to edit a workspace that's already saved. It picks the
/// number and the name and lets apps be taken off before committing. It
/// doesn't touch the store itself: it hands what the user chose to the
/// action it was given.</summary>
public sealed class WorkspaceSheetViewModel : Observable
{
    private readonly ToolboxText text;
    private readonly IReadOnlyList<Workspace> saved;
    private readonly ShortcutRowState keys;
    private readonly Workspace? editing;
    private readonly Action<WorkspaceNumber, string, IReadOnlyList<SavedWindow>> commit;
    private readonly WorkspaceNumber[] numbers;
    private readonly List<SavedWindow> kept;
    private WorkspaceNumber chosen;
    private string name;

    private WorkspaceSheetViewModel(ToolboxText text, IReadOnlyList<Workspace> saved, ShortcutRowState keys, Workspace? editing, WorkspaceNumber chosen, IReadOnlyList<SavedWindow> windows, AppIconCache icons, IReadOnlyList<SavedApp> missing, Action<WorkspaceNumber, string, IReadOnlyList<SavedWindow>> commit)
    {
        this.text = text;
        this.saved = saved;
        this.keys = keys;
        this.editing = editing;
        this.commit = commit;
        this.chosen = chosen;
        kept = [.. windows];
        // Free numbers come before taken ones, each group in ascending value, so the list opens on
        // what can be saved without replacing anything. NumberOptions is built from this same
        // order, so an index into one is an index into the other.
        numbers = [.. WorkspaceNumber.All.OrderBy(number => Taken(number) is not null).ThenBy(number => number.Value)];
        NumberOptions = [.. numbers.Select(number => Taken(number) is { } taken ? text.TakenNumber(number, taken.Name) : number.Value.ToString(System.Globalization.CultureInfo.CurrentCulture))];
        name = editing?.Name ?? Suggested(chosen);
        ObservableCollection<WorkspaceScreenLine> screens = [];
        foreach (var line in windows.GroupBy(window => window.Screen.Id).Select(screen =>
        {
            // Screens are grouped by Id, but the label comes from the first window on that screen.
            // If windows of one Id carry different names, the first one wins.
            var shown = windows.First(window => window.Screen.Id == screen.Key).Screen.Name;
            ObservableCollection<WorkspaceAppChip> apps = [];
            // One chip per distinct app on this screen, even when the app has several windows
            // there. Removing the chip removes all of them.
            foreach (var chip in AppIdentity.Distinct([.. screen.Select(window => window.App)])
                .Select(app => icons.Load(new WorkspaceAppChip(app, text.RemoveApp(app.Name), text.Remove, chip => Remove(screen.Key, chip)), app)))
                apps.Add(chip);
            return new WorkspaceScreenLine(shown, apps);
        }))
            screens.Add(line);
        Screens = screens;
        foreach (var chip in Screens.SelectMany(screen => screen.Apps))
            chip.ShowInstalled(!missing.Any(chip.App.IsSameApp));
    }

    /// <summary>Opens to save: at the number the shortcut chose, or else the
    /// first one still free, or the first one at all if they're all taken.</summary>
    internal static WorkspaceSheetViewModel Saving(ToolboxText text, IReadOnlyList<Workspace> saved, ShortcutRowState keys, WorkspaceNumber? number, IReadOnlyList<SavedWindow> windows, AppIconCache icons, Action<WorkspaceNumber, string, IReadOnlyList<SavedWindow>> save) =>
        new(text, saved, keys, null, number ?? WorkspaceNumber.All.FirstOrDefault(free => saved.All(workspace => workspace.Number != free), WorkspaceNumber.All[0]), windows, icons, [], save);

    /// <summary>Opens to edit one that's already saved, with its windows and
    /// its name.</summary>
    internal static WorkspaceSheetViewModel Editing(ToolboxText text, IReadOnlyList<Workspace> saved, ShortcutRowState keys, Workspace workspace, AppIconCache icons, IReadOnlyList<SavedApp> missing, Action<WorkspaceNumber, string, IReadOnlyList<SavedWindow>> edit) =>
        new(text, saved, keys, workspace, workspace.Number, workspace.Windows, icons, missing, edit);

    public ToolboxText Text => text;

    public string Title => editing is null ? text.SaveWorkspace : text.EditWorkspace;

    /// <summary>How long a workspace's name can be.</summary>
    public int MaxNameLength => 40;

    /// <summary>What to call it; every change re-checks whether the sheet can
    /// be committed.</summary>
    public string Name
    {
        get => name;
        set
        {
            if (Set(ref name, value))
                Raise(nameof(CanCommit));
        }
    }

    /// <summary>The numbers to choose from, free ones first, each taken one
    /// marked with the workspace that holds it.</summary>
    public IReadOnlyList<string> NumberOptions { get; }

    public int NumberIndex
    {
        get => Array.IndexOf(numbers, chosen);
        set
        {
            // An out-of-range index does nothing, and so does picking the number already chosen,
            // so a picker that reports -1 while resetting can't clear the choice.
            if (value is < 0 || value >= numbers.Length || numbers[value] == chosen)
                return;
            // The name follows the number only while saving and only if it still equals the
            // suggestion for the old number. A name the user typed stays, and so does the name of
            // a workspace being edited.
            var followsOwnName = editing is null && name == Suggested(chosen);
            chosen = numbers[value];
            if (followsOwnName)
                Name = Suggested(chosen);
            Raise(nameof(NumberIndex), nameof(Caption), nameof(HasCaption), nameof(CommitTitle));
        }
    }

    /// <summary>When editing, that the workspace already holding the chosen
    /// number moves to this one's number; otherwise how the chosen number
    /// opens, or nothing while the shortcut keys are off.</summary>
    public string Caption
    {
        get
        {
            // While editing, picking a number another workspace holds swaps the two. The caption
            // names the other workspace and the number it will get, which is this one's current
            // number.
            if (editing is { } current && Taken(chosen) is { } taken && taken.Number != current.Number)
                return text.MovesTo(taken.Name, current.Number);
            return keys.IsOn
                ? text.OpensWith(keys.Modifiers, chosen)
                : "";
        }
    }

    public bool HasCaption => Caption.Length > 0;

    /// <summary>What the windows about to be saved are running on, one line
    /// per screen and one chip per program.</summary>
    public ObservableCollection<WorkspaceScreenLine> Screens { get; }

    public bool HasWindows => Screens.Count > 0;

    public bool HasNoWindows => !HasWindows;

    /// <summary>
    /// Editing always says Done, since any clash there is a swap. Saving onto a taken number says
    /// Replace.
    /// </summary>
    public string CommitTitle => editing is not null ? text.Done : Taken(chosen) is null ? text.Save : text.Replace;

    /// <summary>Whether there are windows to save and the name has anything
    /// but spaces in it.</summary>
    public bool CanCommit => HasWindows && Workspace.Named(name) is not null;

    public void Commit()
    {
        // Checked again here because the button may not have caught up with the latest name. The
        // trimmed name from Named is what gets saved, not the raw text.
        if (CanCommit && Workspace.Named(name) is { } named)
            commit(chosen, named, kept);
    }

    /// <summary>Removes one app's windows on one screen from what's about to
    /// be saved: only this screen, only this app, every window of it.</summary>
    private void Remove(string screenId, WorkspaceAppChip chip)
    {
        // Only this screen's windows of the app are dropped. The same app kept on another screen
        // stays.
        kept.RemoveAll(window => window.Screen.Id == screenId && window.App.IsSameApp(chip.App));
        var screen = Screens.First(screen => screen.Apps.Contains(chip));
        screen.Apps.Remove(chip);
        // A screen with no apps left is removed with its line. Once the last one goes, HasWindows
        // turns false and the sheet can no longer commit.
        if (screen.Apps.Count is 0)
            Screens.Remove(screen);
        Raise(nameof(HasWindows), nameof(HasNoWindows), nameof(CanCommit));
    }

    private Workspace? Taken(WorkspaceNumber number) => saved.FirstOrDefault(workspace => workspace.Number == number);

    private string Suggested(WorkspaceNumber number) => Taken(number) is { } workspace ? workspace.Name : text.DefaultName(number);
}

/// <summary>One screen the windows about to be saved run on, and the apps
/// on it, one chip each.</summary>
public sealed record WorkspaceScreenLine(string Screen, ObservableCollection<WorkspaceAppChip> Apps);

/// <summary>One program whose windows open, on one screen.</summary>
public sealed partial class WorkspaceAppChip : AppIcon
{
    private const int IconSize = 32;
    private Action<WorkspaceAppChip> remove = null!;

    internal SavedApp App { get; }

    /// <summary>What a click asks to remove, with the program's name.</summary>
    public string RemoveName { get; }

    /// <summary>The same thing's name in the chip's context menu.</summary>
    public string MenuText { get; }

    public void Remove() => remove(this);
}

/// <summary>The workspaces settings: the shortcut that opens each numbered
/// workspace, and saving, editing, opening and deleting those
/// workspaces.</summary>
public sealed class WorkspacesSettingsViewModel : Observable
{
    private readonly ToolboxText text;
    private readonly WorkspacesActions actions;
    private readonly AppIconCache icons;
    private bool isAllowed;

    internal WorkspacesSettingsViewModel(ShortcutRowItem shortcut, ToolboxText text, WorkspacesActions actions)
    {
        Shortcut = shortcut;
        this.text = text;
        this.actions = actions;
        icons = new(actions.Icon);
        SaveCurrentWindows = new(() => CaptureAndOffer(null), "");
        Reload();
    }

    public ObservableCollection<WorkspaceItem> Items { get; } = [];
    public ShortcutRowItem Shortcut { get; }
    public ToolboxText Text => text;

    IReadOnlyList<Workspace> saved = [];
    IReadOnlyList<SavedApp> missing = [];

    /// <summary>Captures the windows on the screens right now and offers to
    /// save them through the sheet.</summary>
    public BusyAction SaveCurrentWindows { get; }

    /// <summary>Shows the sheet, for the window to carry out.</summary>
    public Action<WorkspaceSheetViewModel>? ShowSheet { get; set; }

    /// <summary>Whether deleting the workspace with the given name was asked
    /// of the user and they answered yes.</summary>
    public Func<string, Task<bool>>? ConfirmDelete { get; set; }

    /// <summary>Offers to save: opens the sheet with what's captured, at the
    /// number the shortcut chose, or none.</summary>
    public void OfferSave(WorkspaceNumber? number, IReadOnlyList<SavedWindow> windows) =>
        ShowSheet?.Invoke(WorkspaceSheetViewModel.Saving(text, saved, actions.State(), number, windows, icons, actions.Save));

    /// <summary>Re-reads what's saved and rebuilds the rows, reusing the row
    /// already there for a number that still has one, then looks for apps
    /// that are no longer installed.</summary>
    public void Reload()
    {
        saved = actions.Saved();
        // Keyed by number, so a workspace that keeps its number keeps its row object and only its
        // contents are redrawn. This throws if two rows ever share a number.
        var existing = Items.ToDictionary(item => item.Number);
        Items.Clear();
        foreach (var workspace in saved)
        {
            var item = existing.GetValueOrDefault(workspace.Number) ?? new(workspace.Number, this);
            // Rows take the missing apps found by the last scan until the new scan below replaces
            // them, so a fresh row can show marks from the list before.
            item.Show(workspace, text, missing, isAllowed);
            Items.Add(item);
        }
        // Not awaited: Reload returns at once and the marks arrive whenever the scan ends.
        ShowMissingAppsAsync(saved);
    }

    /// <summary>Finds the saved apps that are no longer installed, off the
    /// calling thread, and marks them on each row. Drops what it found if
    /// <paramref name="reading"/> is no longer the list being shown.</summary>
    private async Task ShowMissingAppsAsync(IReadOnlyList<Workspace> reading)
    {
        var found = await Task.Run(() => reading.SelectMany(workspace => workspace.Windows).Select(window => window.App).Distinct()
            .Where(app => !actions.IsInstalled(app)).ToList());
        // A newer Reload swaps in a new list, so a scan that started on the old one finishes late
        // and must not overwrite the marks. Comparing by reference works because every Reload
        // reads a fresh list.
        if (!ReferenceEquals(reading, saved))
            return;
        missing = found;
        foreach (var (item, workspace) in Items.Zip(saved))
            item.ShowMissing(missing);
    }

    /// <summary>Whether the switch behind the whole column is on.</summary>
    internal void Allow(bool allowed)
    {
        isAllowed = allowed;
        SaveCurrentWindows.IsAllowed = allowed;
        foreach (var item in Items)
            item.Allow(allowed);
    }

    internal AppIconCache Icons => icons;

    internal Task Open(WorkspaceNumber number) => actions.Open(number);

    internal async Task CaptureAndOffer(WorkspaceNumber? number) => OfferSave(number, await actions.Capture(WorkspaceSource.Settings));

    internal void Edit(WorkspaceNumber number)
    {
        if (Saved(number) is { } workspace)
            ShowSheet?.Invoke(WorkspaceSheetViewModel.Editing(text, saved, actions.State(), workspace, icons, missing, (chosen, name, windows) => actions.Edit(number, name, chosen, windows)));
    }

    /// <summary>
    /// Answers no, without asking, when the workspace is gone or no one handles the confirmation.
    /// </summary>
    internal async Task<bool> ConfirmsDelete(WorkspaceNumber number) => Saved(number) is { } workspace && ConfirmDelete is { } confirm && await confirm(workspace.Name);

    internal void Delete(WorkspaceNumber number) => actions.Delete(number);

    private Workspace? Saved(WorkspaceNumber number) => saved.FirstOrDefault(workspace => workspace.Number == number);
}
