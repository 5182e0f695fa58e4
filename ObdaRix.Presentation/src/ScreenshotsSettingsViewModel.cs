using System.Runtime.CompilerServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

public sealed class ScreenshotsSettingsViewModel : Observable
{
    /// <summary>
    /// Declaration order of the enum is the order of the after-capture list, so an index from the
    /// list maps straight back to a choice here.
    /// </summary>
    private static readonly AfterCapture[] AfterCaptureChoices = Enum.GetValues<AfterCapture>();

    private readonly ScreenshotSettingsActions actions;
    private ScreenshotsState state;

    private string[] folders = [];
    private bool isAllowed;

    public ScreenshotsSettingsViewModel(ScreenshotsText text, ScreenshotSettingsActions actions)
    {
        Text = text;
        this.actions = actions;
        state = actions.State();

        var rows = new List<CaptureShortcutRowItem>();
        // One row per capture action, each handed Refresh so a change made in a row redraws the
        // whole page.
        rows.AddRange(Enum.GetValues<CaptureAction>().Select(action =>
            new CaptureShortcutRowItem(action, text, actions, Refresh)));
        Rows = [.. rows];

        var afterCaptureLabels = new List<string>();
        afterCaptureLabels.AddRange(AfterCaptureChoices.Select(text.AfterCapture));
        AfterCaptureOptions = [.. afterCaptureLabels];

        // Builds the folder list and shows every row before the page first binds.
        Refresh();
    }

    public ScreenshotsText Text { get; }

    public IReadOnlyList<CaptureShortcutRowItem> Rows { get; }

    // Asking for a folder is Storage's job and the Presentation cannot reach
    // a picker, so the View fills this in — the same late wiring
    // the background picker uses, for the same reason.
    public Func<Task<string?>>? ChooseFolder { get; set; }

    // An empty caption needs no tooltip.
    public string SwitchCaption => isAllowed ? "" : Text.ProOnly;

    public bool IsSwitchEnabled => isAllowed;

    // Read back from the record on every check, not the record read back from
    // the check, so a swallowed save cannot leave the switch lying about it.
    public bool IsOn
    {
        get => state.IsOn;
        set
        {
            // Setting the value the record already holds saves nothing and raises nothing.
            if (value == state.IsOn)
            {
                return;
            }

            actions.SetOn(value);
            Refresh();
        }
    }

    // Greyed with the switch above them: a shortcut that does nothing is not
    // worth ten check-boxes, and letting Pro's rows survive a demotion would
    // let a demoted key keep claiming a letter.
    public bool AreRowsEnabled => isAllowed && state.IsOn;

    // The saved folder, the two Windows already keeps, then asking. The saved
    // folder always comes first, so it is the one ticked.
    public IReadOnlyList<string> FolderOptions { get; private set; } = [];

    public int FolderIndex
    {
        // Always 0 because the saved folder is always first in the list; after a pick, Refresh
        // raises this again so the list falls back to the saved folder.
        get => 0;
        set
        {
            // The index one past the last folder is the trailing "other" entry, which asks for a
            // folder rather than naming one.
            if (value == folders.Length)
            {
                // Not awaited, so the setter returns at once; the picker's outcome arrives later
                // through the save and Refresh in ChooseOtherFolder.
                _ = ChooseOtherFolder();
                return;
            }

            // Index 0 is already the saved folder, and anything out of range is ignored.
            if (value > 0 && value < folders.Length)
            {
                actions.SetSaveFolder(folders[value]);
                Refresh();
            }
        }
    }

    // What one capture does with the new file.
    public IReadOnlyList<string> AfterCaptureOptions { get; }

    public int AfterCaptureIndex
    {
        // Gives -1 if the saved choice is not one of the enum's values, which leaves nothing
        // selected.
        get => Array.IndexOf(AfterCaptureChoices, state.AfterCapture);
        set
        {
            // Out-of-range indexes, such as -1 when the list clears, and re-picking the current
            // choice save nothing.
            if (value >= 0 && value < AfterCaptureChoices.Length && AfterCaptureChoices[value] != state.AfterCapture)
            {
                actions.SetAfterCapture(AfterCaptureChoices[value]);
                Refresh();
            }
        }
    }

    public bool ShowsPointer
    {
        get => state.ShowsPointer;
        set
        {
            if (value != state.ShowsPointer)
            {
                actions.SetShowsPointer(value);
                Refresh();
            }
        }
    }

    public bool ShowsLoupe
    {
        get => state.ShowsLoupe;
        set
        {
            if (value != state.ShowsLoupe)
            {
                actions.SetShowsLoupe(value);
                Refresh();
            }
        }
    }

    // Restoring changes nothing while every shortcut is on its default, so it
    // is offered only when one is not — and greyed, with the rows, while they
    // are.
    public bool CanRestoreDefaults => AreRowsEnabled && !state.HasDefaultShortcuts;

    // Whether switching it on is even on offer — asked afresh on every change,
    // because Pro runs in the background and can lapse with this page open.
    // It says nothing about the state: a demoted feature shows why, and its
    // rows stay visible and greyed, not hidden.
    public void Show(ProFeatureState proFeatures)
    {
        // Anything but Allowed counts as not allowed.
        isAllowed = proFeatures == ProFeatureState.Allowed;
        Refresh();
    }

    public void RestoreDefaults()
    {
        actions.RestoreDefaults();
        Refresh();
    }

    public void SettingsWereReset()
    {
        actions.SettingsWereReset();
        Refresh();
    }

    public void Refresh()
    {
        state = actions.State();

        // Duplicates are dropped ignoring case, so a save folder that is also the default or
        // desktop folder appears once, at its first place.
        string[] options = [.. new[] { state.SaveFolder, state.Folders.Default, state.Folders.Desktop }
            .Distinct(StringComparer.OrdinalIgnoreCase)];
        // The list is rebuilt and raised only when the folders change, so an ordinary refresh does
        // not reset the bound list.
        if (!options.SequenceEqual(folders))
        {
            folders = options;
            var labels = new List<string>();
            labels.AddRange(folders.Select(FolderName));
            // The "other" entry is always last, at index folders.Length.
            labels.Add(Text.FolderOther);
            FolderOptions = [.. labels];
            Raise(nameof(FolderOptions));
        }

        foreach (var row in Rows)
        {
            // Rows are shown before the raise below, so they already hold the new state when
            // AreRowsEnabled is announced.
            row.Show(AreRowsEnabled, state);
        }

        Raise(
            nameof(IsOn),
            nameof(IsSwitchEnabled),
            nameof(SwitchCaption),
            nameof(AreRowsEnabled),
            nameof(FolderIndex),
            nameof(AfterCaptureIndex),
            nameof(ShowsPointer),
            nameof(ShowsLoupe),
            nameof(CanRestoreDefaults));
    }

    // The folder's own name is the short one; a path without one, such as a
    // drive root, is shown whole.
    private static string FolderName(string folder) =>
        Path.GetFileName(folder.TrimEnd(Path.DirectorySeparatorChar)) is { Length: > 0 } leaf ? leaf : folder;

    private async Task ChooseOtherFolder()
    {
        try
        {
            // Copied once so the check and the call see the same delegate.
            var picker = ChooseFolder;
            // No picker, or a cancelled pick returning null, saves nothing.
            if (picker is not null &&
                await picker() is { } chosen)
            {
                actions.SetSaveFolder(chosen);
            }
        }
        finally
        {
            // Runs even when nothing was chosen or the picker throws, so the list moves its tick
            // back off the "other" entry.
            Refresh();
        }
    }
}
