/*
 * Backs the toolbox settings page: four shortcut rows, a fifth row handed to the workspaces group,
 * and the files, screenshots and upgrade parts. Refresh is the central step. It reads every row's
 * state, works out each row's offered key sets from the other rows' keys, pushes the result into
 * the rows, enables the Pro-gated groups and raises every derived property. Each row's changed
 * callback is Refresh, so an edit to one row redraws them all, which matters because one row's
 * keys change what the others may offer. Show takes the computer status, stores what the page
 * depends on, and returns early when none of that has changed.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// Knows the shortcut rows, their taken-key notes and each row's own caption. Names, captions and hints are already
/// written in the settings text.
/// </summary>
public sealed partial class ToolboxSettingsViewModel : Observable
{
    private readonly ToolboxActions actions;
    private readonly ProTourText tour;
    /// <summary>
    /// Starts locked, so until the first Show that reports otherwise, every Pro-gated part is shown
    /// as unavailable.
    /// </summary>
    private ProFeatureState proFeatures = ProFeatureState.Locked;
    /// <summary>
    /// Null when the status has no trial end date.
    /// </summary>
    private long? proTrialDaysLeft;
    private bool hasProTrialEnded;
    private string[] withoutPicture = [];
    private string[] withoutControl = [];

    public ToolboxSettingsViewModel(Words words, ToolboxActions actions, AccountActions account)
    {
        Text = words.Toolbox;
        tour = words.ProTour;
        this.actions = actions;

        Move = new ShortcutRowItem(WindowShortcutRow.Move, Text, words.Settings, actions, Refresh);
        Snap = new ShortcutRowItem(WindowShortcutRow.Snap, Text, words.Settings, actions, Refresh);
        PictureInPicture = new ShortcutRowItem(WindowShortcutRow.PictureInPicture, Text, words.Settings, actions, Refresh);
        ControlDisplay = new ShortcutRowItem(WindowShortcutRow.ControlDisplay, Text, words.Settings, actions, Refresh);
        Upgrade = PurchaseViewModel.Upgrade(account, words.Account, ProUpgradeEntryPoint.Toolbox);

        Files = new FilesGroupViewModel(Text, actions.Files, words.Settings.OpenFailed);
        Screenshots = new ScreenshotsSettingsViewModel(words.Screenshots, actions.Screenshots);
        // The workspaces row is reached afterwards only through Workspaces.Shortcut, which Refresh
        // reads, so Workspaces must be set before the Refresh below.
        Workspaces = new WorkspacesSettingsViewModel(
            new ShortcutRowItem(WindowShortcutRow.Workspaces, Text, words.Settings, actions, Refresh),
            Text, actions.Workspaces);
        Refresh();
    }

    public ToolboxText Text { get; }
    public ShortcutRowItem Move { get; }
    public ShortcutRowItem Snap { get; }
    public ShortcutRowItem PictureInPicture { get; }
    public ShortcutRowItem ControlDisplay { get; }
    public FilesGroupViewModel Files { get; }
    public ScreenshotsSettingsViewModel Screenshots { get; }
    public WorkspacesSettingsViewModel Workspaces { get; }
    public BusyAction Upgrade { get; }
    /// <summary>
    /// An ended trial wins over days left, and days left win over the plain upgrade caption.
    /// </summary>
    public string UpgradeCaption => hasProTrialEnded ? tour.TrialEnded
        : (proTrialDaysLeft is { } days ? Text.ProTrialDaysLeft(days) : Text.UpgradeCaption);

    public bool IsProAllowed => proFeatures == ProFeatureState.Allowed;
    /// <summary>A licence without Pro: upgradable, or in its Pro trial.</summary>
    public bool OffersUpgrade => proFeatures == ProFeatureState.Upgradable || proTrialDaysLeft is not null;
    public string PowerCaption => IsProAllowed ? "" : Text.ProOnly;
    /// <summary>
    /// Only when Pro is allowed is the host availability asked for, and it is asked on every read
    /// of this caption.
    /// </summary>
    public string SignInScreenCaption => IsProAllowed ? (actions.IsHostUnavailable() ? Text.SignInScreenUnavailable : "")
        : Text.ProOnly;
    public string PencilCaption => IsProAllowed ? "" : Text.ProOnly;

    public bool SleepsAndWakesDisplays
    {
        get => actions.SleepsAndWakesDisplays();
        set
        {
            // Compares with the value the actions report now, not a cached copy, so a change made
            // elsewhere is still seen.
            if (value != actions.SleepsAndWakesDisplays())
            {
                actions.SetSleepsAndWakesDisplays(value);
                Raise(nameof(SleepsAndWakesDisplays));
            }
        }
    }

    public bool ShowsSignInScreen
    {
        get => actions.ShowsSignInScreen();
        set
        {
            if (value != actions.ShowsSignInScreen())
            {
                actions.SetShowsSignInScreen(value);
                Raise(nameof(ShowsSignInScreen));
            }
        }
    }

    /// <summary>Pro features are needed for the fixed combinations.</summary>
    public bool CanRestoreWindowDefaults => CanRestore(WindowRows);
    public bool CanRestoreDisplayDefaults => CanRestore(DisplayRows);
    public bool CanRestoreWorkspaceDefaults => CanRestore(new[] { Workspaces.Shortcut });

    private ShortcutRowItem[] WindowRows => new[] { Move, Snap };
    private ShortcutRowItem[] DisplayRows => new[] { PictureInPicture, ControlDisplay };

    public void Show(ComputerStatus status, DateTimeOffset now)
    {
        var pictureKeepers = Lacking(status, DisplayTools.PictureInPicture);
        var controlKeepers = Lacking(status, DisplayTools.DesktopControl);
        // For example, a trial that ends three days from now gives the days TrialStatus reports;
        // no end date gives null.
        var days = status.ProTrialEndsAt is { } ends ? TrialStatus.Until(ends, now).DaysLeft : (long?)null;
        var ended = status.ProIntroduction == ProIntroductionState.Ended;
        // The lists of unavailable displays are compared in order, so the same displays reported
        // in a new order also count as a change.
        if (status.ProFeatures == proFeatures && days == proTrialDaysLeft && ended == hasProTrialEnded
            && pictureKeepers.SequenceEqual(withoutPicture) && controlKeepers.SequenceEqual(withoutControl))
            return;
        (withoutPicture, withoutControl, proTrialDaysLeft, hasProTrialEnded) = (pictureKeepers, controlKeepers, days, ended);
        // The Pro state is stored apart from the other four values, so the screenshots group is
        // told only when it really changes.
        if (status.ProFeatures != proFeatures)
        {
            proFeatures = status.ProFeatures;
            Screenshots.Show(proFeatures);
        }
        // Drops the upgrade action's state once neither an upgrade nor a trial is on offer.
        if (!OffersUpgrade)
            Upgrade.Forget();
        Refresh();
    }

    /// <summary>Checks whether the sign-in screen is available.</summary>
    public void Appeared()
    {
        actions.CheckHost();
    }

    public void RestoreWindowDefaults() => Restore(WindowRows);
    public void RestoreDisplayDefaults() => Restore(DisplayRows);
    public void RestoreWorkspaceDefaults() => Restore(new[] { Workspaces.Shortcut });

    /// <summary>
    /// Each part resets its own settings first; Refresh then re-reads them all.
    /// </summary>
    public void SettingsWereReset()
    {
        actions.SettingsWereReset();
        actions.Workspaces.SettingsWereReset();
        Files.SettingsWereReset();
        Screenshots.SettingsWereReset();
        Refresh();
    }

    public void Refresh()
    {
        var allowed = IsProAllowed;
        // Rows are shown in the order Move, Snap, picture-in-picture, display control, then
        // workspaces.
        var shown = WindowRows.Concat(DisplayRows).Append(Workspaces.Shortcut).ToList();
        // Every state is read once, before any row is shown, so each row's offered sets are worked
        // out from the same snapshot of the other rows' keys.
        var states = shown.ToDictionary(row => row.Row, row => actions.State(row.Row));
        foreach (var row in shown)
        {
            row.Show(allowed, states[row.Row],
                ShortcutModifierSets.For(row.Row, other => states[other].Modifiers), Without(row.Row));
        }
        Files.Allow(allowed);
        Workspaces.Allow(allowed);
        Raise(nameof(OffersUpgrade), nameof(UpgradeCaption), nameof(CanRestoreWindowDefaults), nameof(CanRestoreDisplayDefaults),
            nameof(CanRestoreWorkspaceDefaults), nameof(IsProAllowed), nameof(PowerCaption), nameof(SignInScreenCaption),
            nameof(PencilCaption), nameof(SleepsAndWakesDisplays), nameof(ShowsSignInScreen));
    }

    /// <summary>
    /// Needs Pro and at least one row off its shipped keys. For example, Move on defaults and Snap
    /// changed gives true; both on defaults gives false.
    /// </summary>
    private bool CanRestore(ShortcutRowItem[] group) => IsProAllowed && group.Any(row => !row.HasDefaultModifiers);

    private void Restore(ShortcutRowItem[] group)
    {
        // Refreshes after the restore so the rows show the keys just written.
        actions.RestoreDefaults(group.Select(row => row.Row).ToList());
        Refresh();
    }

    /// <summary>The caption may not promise a key combination that the display cannot reach.</summary>
    private string[] Without(WindowShortcutRow row) => row switch
    {
        WindowShortcutRow.PictureInPicture => withoutPicture,
        WindowShortcutRow.ControlDisplay => withoutControl,
        _ => [],
    };

    /// <summary>Every display that is connected, but that the computer cannot control for the lack of this tool.</summary>
    private static string[] Lacking(ComputerStatus status, DisplayTools tool) => status.Displays
        .Where(display => display.Session.Phase.IsConnected && !display.Tools.HasFlag(tool))
        .Select(display => display.Name).ToArray();
}
