/*
 * Turns the latest computer status, the toolbox switch settings and the shortcut state into the
 * tour's rows, key hints, try targets and a per-display files list. Show stores a status and, when
 * introducesPro is set, updates the trial line and the lock state. Refresh rereads the switch
 * values from ToolboxActions, and ShowFiles replaces the files rows. Show and Refresh end in
 * ShowReach, which rebuilds every row and then calls ShowFilesLines; ShowFiles calls
 * ShowFilesLines directly. The public switch setters call ToolboxActions only when the value
 * really changes.
 */
using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

public sealed partial class ProTourViewModel : Observable
{
    private readonly ToolboxActions actions;
    private readonly bool introducesPro;
    private readonly ToolboxText toolbox;
    private readonly ScreenshotsText screenshots;
    private readonly string openFailed;

    /// <summary>
    /// Starts as Empty, so the constructor's Refresh can run ShowReach before any Show arrives.
    /// </summary>
    private ComputerStatus status = ComputerStatus.Empty;
    /// <summary>
    /// Filled from actions.Files.Rows() in the constructor and replaced by ShowFiles;
    /// ShowFilesLines filters it by the displays that offer files.
    /// </summary>
    private IReadOnlyList<DisplayFilesRow> filesRows;
    private bool sleepsAndWakesDisplays;
    private bool showsSignInScreen;
    private bool filesOn;
    /// <summary>
    /// Set by ShowReach when at least one reached display carries the Files tool; FilesChoice and
    /// OffersFilesTurnOn read it.
    /// </summary>
    private bool offersFiles;
    private bool canTakeScreenshot;
    private string line = "";

    /// <summary>
    /// Id of the first connected display that can run the tool while its shortcut row is on; a null
    /// value disables the matching Try command.
    /// </summary>
    private InstallationId? pictureTarget;
    private InstallationId? controlTarget;
    /// <summary>
    /// Stays null until Show sees a ProIntroduction with introducesPro set; null counts as unlocked
    /// because IsLocked tests only for Ended.
    /// </summary>
    private ProIntroductionState? introduction;

    public ProTourText Text { get; }

    public ObservableCollection<FilesDisplayItem> FilesDisplays { get; } = [];

    public bool IsLocked => introduction == ProIntroductionState.Ended;
    public bool IsUnlocked => !IsLocked;
    public string Title => IsLocked ? toolbox.UpgradeTitle : Text.Title;
    public string Line => line;
    public bool CanTryPictureInPicture => pictureTarget is not null;
    public bool CanTryControl => controlTarget is not null;

    public ProTourRow Files { get; }
    public ProTourRow PictureInPicture { get; }
    public ProTourRow Control { get; }
    public ProTourRow SleepAndWake { get; }
    public ProTourRow SignInScreen { get; }
    public ProTourRow WindowManagement { get; }
    public ProTourRow Workspaces { get; }
    public ProTourRow Screenshots { get; }
    public ProTourRow Pencil { get; }
    public string SleepSwitchName => toolbox.SleepAndWake;
    public string SignInSwitchName => toolbox.SignInScreen;

    public bool SleepsAndWakesDisplays
    {
        get => sleepsAndWakesDisplays;
        set
        {
            // Set returns true only on a real change, so assigning the same value does not call
            // the action again.
            if (Set(ref sleepsAndWakesDisplays, value))
            {
                actions.SetSleepsAndWakesDisplays(value);
            }
        }
    }

    public bool ShowsSignInScreen
    {
        get => showsSignInScreen;
        set
        {
            if (Set(ref showsSignInScreen, value))
            {
                actions.SetShowsSignInScreen(value);
            }
        }
    }

    public bool FilesOn
    {
        get => filesOn;
        set
        {
            if (Set(ref filesOn, value))
            {
                // The value is pushed first, then its dependents are raised, and the lines are
                // rebuilt because filesOn decides which rows ShowFilesLines keeps.
                actions.Files.SetOn(value);
                Raise(nameof(FilesChoice), nameof(OffersFilesTurnOn));
                ShowFilesLines();
            }
        }
    }

    /// <summary>
    /// Null when no reached display offers files, so the view can tell "not offered" apart from on
    /// and off.
    /// </summary>
    public bool? FilesChoice => offersFiles ? FilesOn : null;
    public bool OffersFilesTurnOn => offersFiles && !filesOn;

    public bool CanTakeScreenshot
    {
        get => canTakeScreenshot;
        private set => Set(ref canTakeScreenshot, value);
    }

    public ProTourViewModel(
        Words words,
        ToolboxActions actions,
        bool introducesPro = false)
    {
        Text = words.ProTour;
        this.actions = actions;
        this.introducesPro = introducesPro;
        toolbox = words.Toolbox;
        screenshots = words.Screenshots;
        openFailed = words.Settings.OpenFailed;
        // Fetched before Refresh runs, because Refresh reaches ShowFilesLines, which reads
        // filesRows.
        filesRows = actions.Files.Rows();
        Files = new ProTourRow("\uEDA2", Text.Files, Text.FilesCaption);
        PictureInPicture = new ProTourRow("\uE73F", Text.PictureInPicture, Text.PictureInPictureCaption);
        Control = new ProTourRow("\uE765", Text.Control, Text.ControlCaption);
        SleepAndWake = new ProTourRow("\uE708", Text.SleepAndWake, Text.SleepAndWakeCaption);
        SignInScreen = new ProTourRow("\uE72E", Text.SignInScreen, Text.SignInScreenCaption);
        WindowManagement = new ProTourRow("\uF0E2", Text.WindowManagement, Text.WindowManagementCaption);
        Workspaces = new ProTourRow("\uE7C4", Text.Workspaces, Text.WorkspacesCaption);
        Screenshots = new ProTourRow("\uE722", Text.Screenshots, Text.ScreenshotsCaption);
        Pencil = new ProTourRow("\uED63", Text.Pencil, Text.PencilCaption);
        // Runs last so that every row already exists when ShowReach fills it.
        Refresh();
    }

    public void TurnOnFiles()
    {
        FilesOn = true;
    }

    public void TryPictureInPicture()
    {
        // Does nothing when ShowReach found no target.
        if (pictureTarget is { } display)
        {
            actions.Trials.PictureInPicture(display);
        }
    }

    public void TryControl()
    {
        if (controlTarget is { } display)
        {
            actions.Trials.Control(display);
        }
    }

    public void TakeScreenshot()
    {
        actions.Screenshots.CaptureArea();
    }

    public void Record()
    {
        actions.Screenshots.RecordScreen();
    }

    public void Show(ComputerStatus shown, DateTimeOffset now)
    {
        status = shown;
        // Without introducesPro, or when the status has no ProIntroduction, the line and the lock
        // state keep their earlier values.
        if (introducesPro
            && shown.ProIntroduction is { } state)
        {
            // Trial with an entitlement whose ProEnd returns a date gives the days-left text;
            // Trial without one gives an empty line; Ended gives TrialEnded.
            var next = state switch
            {
                ProIntroductionState.Trial when shown.Entitlement is { } own
                    && AccessPolicy.ProEnd(own) is { } end =>
                    toolbox.ProTrialDaysLeft(
                        TrialStatus.Until(end, now).DaysLeft),
                ProIntroductionState.Ended => Text.TrialEnded,
                _ => "",
            };

            Set(ref line, next, nameof(Line));
            // IsLocked, IsUnlocked and Title all derive from introduction, so they are raised
            // together and only when the state changes.
            if (state != introduction)
            {
                introduction = state;
                Raise(nameof(IsLocked), nameof(IsUnlocked), nameof(Title));
            }
        }

        ShowReach();
    }

    public void ShowFiles(IReadOnlyList<DisplayFilesRow> shown)
    {
        filesRows = shown;
        // The field is written and FilesOn is raised without going through the setter, so
        // actions.Files.SetOn is not called for a value read from actions.
        Set(ref filesOn, actions.Files.IsOn(), nameof(FilesOn));
        Raise(nameof(FilesChoice), nameof(OffersFilesTurnOn));
        ShowFilesLines();
    }

    public void Refresh()
    {
        // The fields are written directly, bypassing the setters, so that values read from actions
        // are not pushed back to them.
        sleepsAndWakesDisplays = actions.SleepsAndWakesDisplays();
        showsSignInScreen = actions.ShowsSignInScreen();
        filesOn = actions.Files.IsOn();
        Raise(nameof(SleepsAndWakesDisplays), nameof(ShowsSignInScreen), nameof(FilesOn), nameof(OffersFilesTurnOn));
        ShowReach();
    }

    private void ShowReach()
    {
        // While locked, no display counts as reached, which clears the targets, the files offer
        // and the files list.
        var reached = IsLocked
            ? new List<DisplayStatus>()
            : status.Displays.Where(Reached).ToList();
        // ORs the tool flags of all reached displays; a display with Files plus another with
        // PictureInPicture gives both flags.
        var tools = reached.Aggregate(
            DisplayTools.None,
            static (tools, display) => tools | display.Tools);
        var screenshots = actions.Screenshots.State();
        pictureTarget = Target(reached, DisplayTools.PictureInPicture, WindowShortcutRow.PictureInPicture);
        controlTarget = Target(reached, DisplayTools.DesktopControl, WindowShortcutRow.ControlDisplay);
        Raise(nameof(CanTryPictureInPicture), nameof(CanTryControl));
        offersFiles = tools.HasFlag(DisplayTools.Files);
        Raise(nameof(FilesChoice), nameof(OffersFilesTurnOn));
        // Requires both an unlocked tour and screenshots being on.
        CanTakeScreenshot = !IsLocked
            && screenshots.IsOn;

        // Locked rows show no keys and no note.
        if (IsLocked)
        {
            foreach (var row in new[] { Files, PictureInPicture, Control, SleepAndWake, SignInScreen, WindowManagement, Workspaces, Screenshots, Pencil })
            {
                row.Show([], "");
            }

            ShowFilesLines();
            return;
        }

        // The note appears only when no display is reached at all.
        Files.Show([], reached.Count == 0 ? Text.NeedsDisplay : "");

        PictureInPicture.Show(
            [.. WindowKey(WindowShortcutRow.PictureInPicture, "", toolbox.WithPictureKey)],
            Need(reached, DisplayTools.PictureInPicture, needsPicture: true));

        Control.Show(
            [.. WindowKey(WindowShortcutRow.ControlDisplay, "", toolbox.WithControlKey)],
            Need(reached, DisplayTools.DesktopControl, needsPicture: true));

        WindowManagement.Show(
            [
                .. WindowKey(WindowShortcutRow.Snap, Text.SnapKey, toolbox.WithSnapKeys),
                .. WindowKey(WindowShortcutRow.Move, Text.MoveKey, toolbox.WithArrows),
            ],
            "");

        Workspaces.Show([.. WindowKey(WindowShortcutRow.Workspaces, "", toolbox.WithDigits)], "");

        Screenshots.Show(
            [
                .. CaptureKey(screenshots, CaptureAction.CaptureArea, Text.CaptureKey),
                .. CaptureKey(screenshots, CaptureAction.RecordScreen, Text.Record),
            ],
            "");

        // A reached Mac display that is connected gives the ready text with its name; Macs that
        // are all still held for setup give NeedsPicture; no Mac gives NeedsPencilDisplay.
        var pencils = reached.Where(display => display.Device == DisplayDevice.Mac).ToList();
        var pencil = pencils.FirstOrDefault(display => display.Session.Phase.IsConnected);
        Pencil.Show(
            [],
            pencil is not null
                ? Text.PencilReady(pencil.Name)
                : pencils.Count > 0
                    ? Text.NeedsPicture
                    : Text.NeedsPencilDisplay);

        ShowFilesLines();
    }

    /// <summary>
    /// A display held for setup while connecting counts as reached, so it affects the notes, but
    /// Target still requires a full connection.
    /// </summary>
    private static bool Reached(DisplayStatus display) =>
        display.Session.Phase.IsConnected
            || display.Session.Phase is ComputerSessionPhase.Connecting { Step: ConnectingStep.HeldForSetup };

    private InstallationId? Target(
        IReadOnlyList<DisplayStatus> reached,
        DisplayTools tool,
        WindowShortcutRow row)
    {
        // A tool whose shortcut row is off has no target, even if a capable display is connected.
        if (!actions.State(row).IsOn)
        {
            return null;
        }

        return reached.FirstOrDefault(display =>
            display.Session.Phase.IsConnected
                && display.Tools.HasFlag(tool))?.Id;
    }

    private string Need(
        IReadOnlyList<DisplayStatus> reached,
        DisplayTools tool,
        bool needsPicture)
    {
        // The checks run in order: nothing reached gives NeedsMacDisplay, reached but none capable
        // gives NeedsMacAsDisplay, and capable but none connected gives NeedsPicture when
        // needsPicture is set. One capable display held for setup gives NeedsPicture.
        var capable = reached.Where(display => display.Tools.HasFlag(tool)).ToList();
        if (reached.Count == 0)
        {
            return Text.NeedsMacDisplay;
        }

        if (capable.Count == 0)
        {
            return Text.NeedsMacAsDisplay;
        }

        return needsPicture
            && !capable.Any(static display => display.Session.Phase.IsConnected)
                ? Text.NeedsPicture
                : "";
    }

    private IEnumerable<ProTourKey> WindowKey(
        WindowShortcutRow row,
        string label,
        Func<ShortcutModifiers, string> keys)
    {
        // An off row yields no key; an on row yields one key whose text is built from its
        // modifiers.
        if (actions.State(row) is not { IsOn: true } state)
        {
            return [];
        }

        return [new ProTourKey(label, keys(state.Modifiers))];
    }

    private IEnumerable<ProTourKey> CaptureKey(
        ScreenshotsState state,
        CaptureAction action,
        string label)
    {
        // Yields nothing when screenshots are off or the action has no shortcut.
        if (!state.IsOn
            || state.Shortcuts.GetValueOrDefault(action) is not { } shortcut)
        {
            return [];
        }

        return
        [
            new ProTourKey(
                label,
                screenshots.Shortcut(shortcut)),
        ];
    }

    private void ShowFilesLines()
    {
        // Repeats ShowReach's reached rule, so ShowFile can rebuild the list without a full
        // ShowReach.
        var reached = IsLocked
            ? new List<DisplayStatus>()
            : status.Displays.Where(Reached).ToList();
        var offering = reached
            .Where(display => display.Tools.HasFlag(DisplayTools.Files))
            .Select(display => display.Id)
            .ToHashSet();
        // With filesOn and offering {A}, the rows for A from filesRows come first, followed by
        // DisplayNeedsUpdate rows for the other reached displays. With files off while something
        // offers them, the list is empty. With nothing offering, every reached display gets a
        // DisplayNeedsUpdate row.
        var shown = (filesOn && offering.Count != 0
                ? filesRows.Where(row => offering.Contains(row.Display))
                : [])
            .Concat(offering.Count != 0 && !filesOn
                ? []
                : reached
                    .Where(display => !offering.Contains(display.Id))
                    .Select(display => new DisplayFilesRow(
                        display.Id,
                        display.Name,
                        DisplayFilesState.DisplayNeedsUpdate,
                        display.Device != DisplayDevice.Mac)))
            .ToList();

        // Sync receives the display ids of shown in order, a key selector and a factory that
        // builds an item from shown at the given index.
        KeyedItems.Sync(
            FilesDisplays,
            [.. shown.Select(row => row.Display)],
            static item => item.Display,
            index => new FilesDisplayItem(
                shown[index].Display,
                toolbox,
                actions.Files,
                openFailed));

        // Built from all displays, so a display held for setup counts as not connected here.
        var notConnected = status.Displays
            .Where(display => !display.Session.Phase.IsConnected)
            .Select(display => display.Id)
            .ToHashSet();
        // Zip pairs the two lists by position, so it depends on FilesDisplays being in the same
        // order as shown after Sync.
        foreach (var (row, item) in shown.Zip(FilesDisplays))
        {
            item.Show(row, notConnected.Contains(row.Display));
        }
    }
}
