/*
 * Presents one window shortcut in the keyboard settings: its label, hint, caption and the key
 * combinations its combo box offers. It also sends the user's edits back to the toolbox actions.
 * An edit through SelectedIndex or IsOn never changes the row's own state; it calls the actions
 * and then the changed callback, and the row only shows the new state once its owner calls Show.
 * Until the first Show, the choices are empty, SelectedIndex reads -1 and any index written to it
 * is ignored.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>One shortcut row in the keyboard settings.</summary>
public sealed class ShortcutRowItem : Observable
{
    private readonly ToolboxText text;
    private readonly SettingsText settings;
    private readonly ToolboxActions actions;
    private readonly Action changed;

    /// <summary>
    /// Read from the actions once in the constructor and afterwards replaced only by Show, so the
    /// getters keep the old value between an edit and the next Show.
    /// </summary>
    private ShortcutRowState state;
    private bool isAllowed;
    private ShortcutModifiers[] choices = [];
    private string[] unavailableOn = [];

    /// <summary>The key combinations the row's combo box offers.</summary>
    public IReadOnlyList<string> Options { get; private set; } = [];

    internal ShortcutRowItem(
        WindowShortcutRow row, ToolboxText text, SettingsText settings, ToolboxActions actions, Action changed)
    {
        Row = row;
        this.text = text;
        this.settings = settings;
        this.actions = actions;
        this.changed = changed;
        state = actions.State(row);
    }

    /// <summary>What the row does, for its label.</summary>
    public string Title => Row switch
    {
        WindowShortcutRow.Move => text.MoveWindow,
        WindowShortcutRow.Snap => text.SnapWindow,
        WindowShortcutRow.PictureInPicture => text.PictureInPicture,
        WindowShortcutRow.ControlDisplay => text.ControlDisplay,
        _ => text.OpenWorkspace,
    };

    /// <summary>
    /// Without Pro the caption is always the Pro-only text. With Pro it joins the notes line by
    /// line, and is empty when there are none.
    /// </summary>
    public string Caption => isAllowed ? string.Join('\n', Notes()) : text.ProOnly;

    /// <summary>Who the tooltip belongs to, for the screen reader.</summary>
    public string HintLabel => settings.MoreInformationAbout(Title);

    /// <summary>
    /// Only the workspaces row, the default arm, adds a second paragraph. That paragraph names the
    /// current keys when the shortcut is on, and uses a keyless wording otherwise.
    /// </summary>
    public string Hint => Row switch
    {
        WindowShortcutRow.Move => text.MoveWindowCaption,
        WindowShortcutRow.Snap => text.SnapWindowCaption,
        WindowShortcutRow.PictureInPicture => text.PictureInPictureCaption,
        WindowShortcutRow.ControlDisplay => text.ControlDisplayCaption,
        _ => text.WorkspacesShortcutCaption + "\n\n" + (state.IsOn ? text.WorkspacesEmpty(state.Modifiers) : text.WorkspacesEmptyWithoutKeys),
    };

    public int SelectedIndex
    {
        // Gives -1 when the current keys are not among the offered choices, as before the first
        // Show.
        get => Array.IndexOf(choices, state.Modifiers);
        set
        {
            // An index outside the choices, such as the -1 a combo box can write when it is
            // cleared, changes nothing.
            if (value >= 0 && value < choices.Length)
            {
                actions.SetModifiers(Row, choices[value]);
                changed();
            }
        }
    }

    public bool IsOn
    {
        get => state.IsOn;
        set
        {
            // Skips a write when a binding only sends back the value it already shows.
            if (value != state.IsOn)
            {
                actions.SetOn(Row, value);
                changed();
            }
        }
    }

    public bool IsEnabled => isAllowed;

    internal WindowShortcutRow Row { get; }

    /// <summary>If its key combinations are the ones it was shipped with.</summary>
    internal bool HasDefaultModifiers => state.HasDefaultModifiers;

    /// <summary>Everything that keeps the row from working as it offers.</summary>
    private IEnumerable<string> Notes()
    {
        // The taken-keys note comes before the unavailable-displays note. With neither, the
        // caption is empty.
        if (state.Taken.Count > 0)
            yield return text.Taken(state.Taken, state.Modifiers);
        if (unavailableOn.Length > 0)
            yield return text.UnavailableOn(unavailableOn);
    }

    internal void Show(bool allowed, ShortcutRowState shown, IReadOnlyList<ShortcutModifiers> offered, string[] without)
    {
        isAllowed = allowed;
        state = shown;
        unavailableOn = without;
        // Rebuilds the option texts only when the offered sets differ in content or order, so the
        // combo box is not reset on every refresh.
        if (!offered.SequenceEqual(choices))
        {
            choices = offered.ToArray();
            Options = offered.Select(Option).ToList();
            Raise(nameof(Options));
        }
        // Raised on every Show, because the state may have changed even when the choices did not.
        Raise(nameof(SelectedIndex), nameof(IsOn), nameof(Caption), nameof(Hint), nameof(IsEnabled));
    }

    /// <summary>How a combination of keys is said in the combo box.</summary>
    private string Option(ShortcutModifiers set) => Row switch
    {
        WindowShortcutRow.Move => text.WithArrows(set),
        WindowShortcutRow.Snap => text.WithSnapKeys(set),
        WindowShortcutRow.PictureInPicture => text.WithPictureKey(set),
        WindowShortcutRow.ControlDisplay => text.WithControlKey(set),
        _ => text.WithDigits(set),
    };
}
