using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// One row per connected display, in the idiom of the keyboard/mouse group: the switch
/// that owns the group switches it on and off, behind the Pro window, and the rows it shows
/// follow the displays it was handed.
/// </summary>
public sealed class FilesGroupViewModel : Observable
{
    private readonly FilesActions actions;
    private readonly string openFailed;
    private IReadOnlyList<DisplayFilesRow> rows;
    private bool isAllowed;
    private bool isOn;

    public ObservableCollection<FilesDisplayItem> Displays { get; } = new();

    public FilesGroupViewModel(ToolboxText text, FilesActions actions, string openFailed)
    {
        Text = text;
        this.actions = actions;
        this.openFailed = openFailed;
        isOn = actions.IsOn();
        rows = actions.Rows();
    }

    public ToolboxText Text { get; }

    /// <summary>The Pro note.</summary>
    public string Caption => isAllowed ? "" : Text.ProOnly;

    public bool IsEnabled => isAllowed;

    public bool IsOn
    {
        get => isOn;
        set
        {
            // Set returns false when the value is unchanged, so the store is written and the list
            // rebuilt only on a real change.
            if (Set(ref isOn, value))
            {
                actions.SetOn(value);
                Sync();
            }
        }
    }

    /// <summary>Shows the rows of the connected displays.</summary>
    public void Show(IReadOnlyList<DisplayFilesRow> shown)
    {
        rows = shown;
        // The switch is read back from the actions rather than kept, so a change made elsewhere
        // shows with the new rows.
        Set(ref isOn, actions.IsOn());
        Sync();
    }

    internal void Allow(bool allowed)
    {
        isAllowed = allowed;
        Raise(nameof(Caption), nameof(IsEnabled));
        Sync();
    }

    internal void SettingsWereReset()
    {
        // The field is set directly and IsOn raised by hand, so the setter does not write the
        // value just read back to the store.
        isOn = actions.IsOn();
        Raise(nameof(IsOn));
        Sync();
    }

    private void Sync()
    {
        // Rows only show while the group is both allowed and switched on; otherwise the list is
        // emptied, and the rows kept are shown again once both hold.
        var shown = isAllowed && isOn ? rows : Array.Empty<DisplayFilesRow>();
        KeyedItems.Sync(Displays, shown.Select(row => row.Display).ToList(),
            item => item.Display,
            index => new FilesDisplayItem(shown[index].Display, Text, actions, openFailed));
        // Zip pairs by position, which holds because Sync has just made Displays match shown one
        // to one and in order.
        foreach (var (row, item) in shown.Zip(Displays))
        {
            item.Show(row);
        }
    }
}

/// <summary>
/// One row of the group: what is on the computer's disk for its display, and the two ways
/// there are to act on it.
/// </summary>
public sealed class FilesDisplayItem : Observable
{
    private readonly ToolboxText text;
    private DisplayFilesRow? row;
    private bool awaitsPicture;

    internal FilesDisplayItem(
        InstallationId display, ToolboxText text, FilesActions actions, string openFailed)
    {
        Display = display;
        this.text = text;
        Reveal = BusyAction.Opening(() => actions.Reveal(display), openFailed);
        AskAgain = new BusyAction(() => actions.AskAgain(display));
    }

    public InstallationId Display { get; }

    public string Name => row?.Name ?? "";

    /// <summary>The plain state word, read next to the name.</summary>
    public string State => row is null
        ? ""
        : text.FilesState(row.State, row.Name, row.IsTouchDisplay);

    /// <summary>The plain outline of what there is for the display.</summary>
    public string Line => row is null
        ? ""
        : text.FilesLine(row.State, row.Name, row.IsTouchDisplay);

    /// <summary>
    /// Whether there is something to show: the display's files are available, and no picture
    /// is awaited for it.
    /// </summary>
    public bool OffersReveal => row?.State == DisplayFilesState.Available && !awaitsPicture;

    /// <summary>Whether there is something to ask again for the display.</summary>
    public bool OffersAskAgain => row?.State is DisplayFilesState.NotShared or DisplayFilesState.Denied;

    public BusyAction Reveal { get; }

    public BusyAction AskAgain { get; }

    public string RevealTitle => text.ShowInExplorer;

    public string AskAgainTitle => text.AskAgain;

    /// <summary>Shows the display's row, and whether a picture is awaited for it.</summary>
    internal void Show(DisplayFilesRow? shown, bool waitsForPicture = false)
    {
        // Records compare by value, so an equal row handed again raises nothing; a changed row or
        // picture wait raises every derived property together.
        if (shown != row || waitsForPicture != awaitsPicture)
        {
            (row, awaitsPicture) = (shown, waitsForPicture);
            Raise(nameof(Name), nameof(State), nameof(Line), nameof(OffersReveal), nameof(OffersAskAgain));
        }
    }
}
