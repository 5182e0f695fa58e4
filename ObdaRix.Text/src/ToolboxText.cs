/*
 * Builds the labels, captions and messages of the toolbox settings UI by looking up keys in a
 * shared TextCatalog. Fixed labels are properties that call Get, and labels with values call
 * Format or Plural to fill in names, counts, workspace numbers or modifier key names. The static
 * Modifiers and KeyName helpers turn shortcut flags and keys into readable text. FilesState and
 * FilesLine map a display's file-sharing state to a message. Each lookup passes through the
 * catalog, so a key the catalog cannot supply throws KeyNotFoundException when the member is used,
 * not when the object is built.
 */
using System.Linq;
using ObdaRix.Domain;

namespace ObdaRix.Text;

public sealed class ToolboxText
{
    /// <summary>
    /// Every property reads this catalog on each access rather than keeping strings from
    /// construction, so the catalog's own cache is what prevents repeated lookups in the source.
    /// </summary>
    private TextCatalog text;

    /// <summary>
    /// This key is never shown as a label of its own; its text is only passed as argument {0} to
    /// the power captions below.
    /// </summary>
    private const string ThisComputer = "common.computerWindows";

    public ToolboxText(TextCatalog text) => this.text = text;

    public string Title => text.Get("settings.toolbox");

    public string UpgradeTitle => text.Get("toolbox.upgradeTitle");

    public string UpgradeCaption => text.Get("toolbox.upgradeCaption");

    /// <summary>
    /// Plural uses the "proTrial.daysLeft#one" key only when days is exactly 1, and "#other" for
    /// any other value; days is always argument {0}.
    /// </summary>
    public string ProTrialDaysLeft(long days) => text.Plural("proTrial.daysLeft", days);

    public string WindowManagement => text.Get("windowManagement.groupTitle");

    public string DisplayGroup => text.Get("role.display");

    public string MoveWindow => text.Get("shortcuts.moveWindow");

    public string MoveWindowCaption => text.Get("shortcuts.moveWindowCaption");

    public string SnapWindow => text.Get("shortcuts.snapWindow");

    public string SnapWindowCaption => text.Get("shortcuts.snapWindowCaption");

    public string PictureInPicture => text.Get("shortcuts.pictureInPicture");

    public string PictureInPictureCaption => text.Get("shortcuts.pictureInPictureCaption");

    public string ControlDisplay => text.Get("shortcuts.controlDisplay");

    public string ControlDisplayCaption => text.Get("shortcuts.controlDisplayCaption");

    public string Pencil => text.Get("displayTools.pencil");

    public string PencilCaption => text.Get("displayTools.pencilCaption");

    public string SignInScreen => text.Get("win.toolbox.signInScreen");

    public string SignInScreenCaption => text.Get("win.toolbox.signInScreenCaption");

    public string SignInScreenUnavailable => text.Get("win.toolbox.signInScreenUnavailable");

    public string ProOnly => text.Get("shortcuts.proOnly");

    public string RestoreDefault => text.Get("shortcuts.restoreDefault");

    public string PowerGroup => text.Get("power.groupTitle");

    /// <summary>
    /// Two lookups take place here: the computer name is resolved first and then placed into the
    /// template, so a missing key for either one throws.
    /// </summary>
    public string SleepAndWake => text.Format("power.sleepAndWake", text.Get(ThisComputer));

    public string SleepAndWakeCaption => text.Format("power.sleepAndWakeCaption", text.Get(ThisComputer));

    public string Files => text.Get("displayFiles.group");

    public string ShowDisplayFiles => text.Get("files.showDisplayFilesWindows");

    public string ShowDisplayFilesCaption => text.Get("files.showDisplayFilesCaption");

    public string ShowInExplorer => text.Get("screenshots.showInExplorer");

    public string AskAgain => text.Get("files.askAgainWindows");

    public string Workspaces => text.Get("workspaces.groupTitle");

    public string OpenWorkspace => text.Get("workspaces.shortcut");

    public string SaveCurrentWindows => text.Get("workspaces.saveCurrent");

    public string Open => text.Get("workspaces.open");

    public string Edit => text.Get("workspaces.edit");

    public string ReplaceWithCurrentWindows => text.Get("workspaces.replace");

    public string Delete => text.Get("workspaces.delete");

    public string DeleteButton => text.Get("menu.delete");

    public string DeleteMessage => text.Get("workspaces.deleteMessage");

    public string SaveWorkspace => text.Get("workspaces.saveTitle");

    public string EditWorkspace => text.Get("workspaces.editTitle");

    public string Name => text.Get("win.workspaces.name");

    public string Number => text.Get("win.workspaces.number");

    public string NoWindows => text.Get("workspaces.noWindows");

    public string Save => text.Get("screenshots.save");

    public string Replace => text.Get("workspaces.replaceButton");

    public string Done => text.Get("common.done");

    public string Cancel => text.Get("common.cancel");

    /// <summary>
    /// The name is placed into the template exactly as it is passed in, without trimming or
    /// escaping.
    /// </summary>
    public string DeleteTitle(string name) => text.Format("workspaces.deleteTitle", name);

    /// <summary>
    /// The template gets the modifiers as one joined string, for example Win|Alt gives "Win+Alt".
    /// </summary>
    public string WorkspacesEmpty(ShortcutModifiers modifiers) => text.Format("workspaces.emptyCaption", Modifiers(modifiers));

    public string WorkspacesEmptyWithoutKeys => text.Get("workspaces.emptyCaptionWithoutKeys");

    public string WorkspacesShortcutCaption => text.Get("workspaces.shortcutCaption");

    public string MoreActions => text.Get("workspaces.moreActions");

    /// <summary>
    /// Only number.Value is given to the template, so the current culture decides how the number is
    /// formatted.
    /// </summary>
    public string DefaultName(WorkspaceNumber number) => text.Format("workspaces.defaultName", number.Value);

    public string TakenNumber(WorkspaceNumber number, string name) => text.Format("workspaces.takenNumber", number.Value, name);

    public string Screens(long count) => text.Plural("workspaces.screens", count);

    /// <summary>
    /// This uses Format and not Plural, so one template serves every count, unlike Screens, which
    /// chooses a #one or #other form.
    /// </summary>
    public string MoreBadge(long count) => text.Format("workspaces.moreAppsBadge", count);

    public string Remove => text.Get("common.remove");

    public string RemoveApp(string name) => text.Format("workspaces.removeApp", name);

    public string MovesTo(string name, WorkspaceNumber number) => text.Format("workspaces.movesTo", name, number.Value);

    /// <summary>
    /// Modifiers and number are combined into a single argument {0}, for example Control|Alt with
    /// number 3 gives "Ctrl+Alt+3".
    /// </summary>
    public string OpensWith(ShortcutModifiers modifiers, WorkspaceNumber number) => text.Format("workspaces.opensWith", Modifiers(modifiers) + "+" + number.Value);

    public string WithDigits(ShortcutModifiers modifiers) => text.Format("workspaces.withDigits", Modifiers(modifiers));

    /// <summary>
    /// Lists at most 12 names and summarises the rest as a plural count, e.g. 15 names show 12 plus
    /// "3 more". The screen count is added only when there are two or more screens.
    /// </summary>
    public string Apps(System.Collections.Generic.IReadOnlyList<string> names, int screens)
    {
        // Take keeps the order the caller supplied, and an empty list gives an empty string here.
        var result = string.Join(", ", names.Take(12));
        if (names.Count > 12)
        {
            // Here the count is always at least 1, because this branch runs only when there are
            // more than 12 names.
            result += " " + text.Plural("workspaces.moreApps", names.Count - 12);
        }

        // A screen count of 0 or a negative count is handled like 1, so no screen text is added.
        return screens <= 1 ? result : result + " " + Screens(screens);
    }

    /// <summary>
    /// One name is shown by name; zero or several names use the plural count form instead.
    /// </summary>
    public string NotInstalled(System.Collections.Generic.IReadOnlyList<string> names) => names.Count == 1
        ? text.Format("workspaces.appNotInstalled", names[0])
        : text.Plural("workspaces.appsNotInstalled", names.Count);

    /// <summary>
    /// Any state not listed, including future enum values, is reported as a failure for the given
    /// display.
    /// </summary>
    public string FilesState(DisplayFilesState state, string display, bool touch = false)
        => state switch
        {
            DisplayFilesState.Available => text.Get("files.state.available"),
            DisplayFilesState.NotConnected => text.Get("status.notConnected"),
            DisplayFilesState.DisplayNeedsUpdate => text.Format("files.state.displayNeedsUpdate", display),
            DisplayFilesState.NotShared => text.Get("files.state.notShared"),
            DisplayFilesState.AwaitingApproval => text.Format(touch ? "files.state.awaitingApprovalTouch" : "files.state.awaitingApproval", display),
            DisplayFilesState.Denied => text.Get("files.state.denied"),
            DisplayFilesState.IdentityChanged => text.Format("files.state.identityChanged", display),
            _ => text.Format("files.state.failed", display)
        };

    /// <summary>
    /// Available, disconnected, not-shared and denied states carry no display name of their own, so
    /// they are paired with it here; the other states already include it.
    /// </summary>
    public string FilesLine(DisplayFilesState state, string display, bool touch = false)
        => state switch
        {
            DisplayFilesState.Available => text.Pair(display, text.Get("common.allowed")),
            DisplayFilesState.NotConnected or DisplayFilesState.NotShared or DisplayFilesState.Denied => text.Pair(display, FilesState(state, display, touch)),
            _ => FilesState(state, display, touch)
        };

    /// <summary>
    /// Names follow the fixed Win, Ctrl, Alt, Shift order of ModifierNames whatever the flag order,
    /// e.g. Shift|Control gives "Ctrl+Shift". No modifiers give an empty string.
    /// </summary>
    public static string Modifiers(ShortcutModifiers modifiers)
        => string.Join("+", ModifierNames.Where(pair => modifiers.HasFlag(pair.Modifier)).Select(pair => pair.Name));

    /// <summary>
    /// These four methods fill {0} only with the joined modifier names; the arrow, snap, picture or
    /// control key comes from the template itself.
    /// </summary>
    public string WithArrows(ShortcutModifiers modifiers) => text.Format("shortcuts.withArrows", Modifiers(modifiers));

    public string WithSnapKeys(ShortcutModifiers modifiers) => text.Format("shortcuts.withSnapKeys", Modifiers(modifiers));

    public string WithPictureKey(ShortcutModifiers modifiers) => text.Format("shortcuts.withPictureKey", Modifiers(modifiers));

    public string WithControlKey(ShortcutModifiers modifiers) => text.Format("shortcuts.withControlKey", Modifiers(modifiers));

    /// <summary>
    /// Names are joined in the order given and are not sorted, unlike Taken; an empty sequence
    /// places an empty string in the template.
    /// </summary>
    public string UnavailableOn(System.Collections.Generic.IEnumerable<string> names) => text.Format("shortcuts.unavailableOn", string.Join(", ", names));

    /// <summary>
    /// Keys are sorted so the list reads the same way whatever order it arrives in, and each key is
    /// prefixed with the same modifiers.
    /// </summary>
    public string Taken(System.Collections.Generic.IEnumerable<ShortcutKey> keys, ShortcutModifiers modifiers)
        => text.Format("shortcuts.taken", string.Join(", ", keys.Order().Select(key => Modifiers(modifiers) + "+" + KeyName(key))));

    /// <summary>
    /// The array order sets the display order used by Modifiers.
    /// </summary>
    private static readonly (ShortcutModifiers Modifier, string Name)[] ModifierNames =
    [
        (ShortcutModifiers.Win, "Win"),
        (ShortcutModifiers.Control, "Ctrl"),
        (ShortcutModifiers.Alt, "Alt"),
        (ShortcutModifiers.Shift, "Shift")
    ];

    /// <summary>
    /// Arrow keys show as arrow symbols; every other key uses the shared key name.
    /// </summary>
    private static string KeyName(ShortcutKey key)
        => key switch
        {
            ShortcutKey.LeftArrow => "←",
            ShortcutKey.RightArrow => "→",
            ShortcutKey.UpArrow => "↑",
            ShortcutKey.DownArrow => "↓",
            _ => ShortcutKeys.Name(key)
        };
}
