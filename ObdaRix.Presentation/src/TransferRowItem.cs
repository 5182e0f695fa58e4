namespace ObdaRix.Presentation;

/// <summary>One file that is moving.</summary>
public sealed class TransferRowItem : Observable
{
    private readonly Action<int> cancel;
    private readonly Action<int> clear;
    private readonly Action<int, bool> prioritize;
    private string title = "";
    private string detail = "";
    private double progress;
    private bool showsBar;
    private bool showsStop;
    private string stopLabel = "";
    private bool showsPriority;
    private bool isPrioritized;
    private string priorityLabel = "";
    private string priorityHelp = "";

    /// <summary>The transfer's, so <see cref="TransfersViewModel"/> can keep this row while its queue neighbours come and go.</summary>
    public int Id { get; }

    public TransferRowItem(int id, string glyph, Action<int> cancel, Action<int> clear, Action<int, bool> prioritize)
    {
        Id = id;
        Glyph = glyph;
        this.cancel = cancel;
        this.clear = clear;
        this.prioritize = prioritize;
    }

    /// <summary>A document, or a folder, by what was dragged.</summary>
    public string Glyph { get; }

    public string Title { get => title; private set => Set(ref title, value); }

    /// <summary>Where the file goes, or why it has stopped.</summary>
    public string Detail { get => detail; private set => Set(ref detail, value); }

    /// <summary>0 to 1.</summary>
    public double Progress { get => progress; private set => Set(ref progress, value); }

    public bool ShowsBar { get => showsBar; private set => Set(ref showsBar, value); }
    public bool ShowsStop { get => showsStop; private set => Set(ref showsStop, value); }

    /// <summary>Cancel, while there is anything to undo; Clear, once a file could not be moved.</summary>
    public string StopLabel { get => stopLabel; private set => Set(ref stopLabel, value); }

    /// <summary>Whether the file may be put ahead of the others.</summary>
    public bool ShowsPriority { get => showsPriority; private set => Set(ref showsPriority, value); }

    public string PriorityLabel { get => priorityLabel; private set => Set(ref priorityLabel, value); }
    public string PriorityHelp { get => priorityHelp; private set => Set(ref priorityHelp, value); }

    /// <summary>Cancels the file, or clears it away if it could not be moved.</summary>
    public void Stop()
    {
        (showsBar ? cancel : clear)(Id);
    }

    public void TogglePriority()
    {
        // Sends the opposite of the last state shown; the row changes only once the next Show call
        // reports it.
        prioritize(Id, !isPrioritized);
    }

    /// <summary>Only changes what has changed, so a bar that is running is not restarted for every detail.</summary>
    internal void Show(string newTitle, string newDetail, double newProgress, bool bar, bool canStop, string label)
    {
        Title = newTitle;
        Detail = newDetail;
        // Set raises a change only for a new value, so a running bar keeps its animation when only
        // the detail changes.
        Progress = newProgress;
        ShowsBar = bar;
        ShowsStop = canStop;
        StopLabel = label;
    }

    /// <summary>Only changes what has changed.</summary>
    internal void ShowPriority(bool shows, bool prioritized, string label, string help)
    {
        ShowsPriority = shows;
        // Kept without raising, since only TogglePriority reads it and the label and help already
        // show the state.
        isPrioritized = prioritized;
        PriorityLabel = label;
        PriorityHelp = help;
    }
}
