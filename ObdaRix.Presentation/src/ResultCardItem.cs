/*
 * Shows one result card by holding the latest ResultCard snapshot and reading every text, progress
 * and running flag from it. Show swaps in a new snapshot and raises change notifications for all
 * the reads derived from it. Whether a start callback was given decides the button layout: with
 * one, start and a trailing stop take turns; without one, only an inline stop appears while
 * running.
 */
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>One result card: the words and progress of what it shows, with the buttons that start and stop it.</summary>
public sealed class ResultCardItem : Observable
{
    public string Heading { get; }
    public string StopTitle { get; }

    public string StartTitle { get; }
    private readonly Action stopAction;
    private readonly Action? start;
    private readonly BusyAction? action;
    private readonly string actionTitle;
    private ResultCard card;
    private bool canStart;
    private bool showsAction;

    public ResultCardItem(string heading, string stopTitle, Action stop,
        string startTitle = "", Action? start = null, BusyAction? action = null, string actionTitle = "")
    {
        Heading = heading;
        StopTitle = stopTitle;
        stopAction = stop;
        StartTitle = startTitle;
        this.start = start;
        this.action = action;
        this.actionTitle = actionTitle;
        // A blank card, so the reads have something to return before the first Show.
        card = new ResultCard("", "", null, false, false, 0);
    }

    public string Title => card.Title;

    public string Detail => card.Detail;

    public bool HasDetail => card.Detail.Length > 0;

    public string Hint => card.Hint ?? "";

    public bool HasHint => card.Hint != null;
    public bool IsWarning => card.IsWarning;
    public bool IsRunning => card.IsRunning;
    /// <summary>
    /// Scaled by 100 for display: a progress of 0.42 reads as 42, and a missing progress reads as
    /// 0.
    /// </summary>
    public double Progress => (card.Progress ?? 0) * 100;

    /// <summary>Running with no progress to show.</summary>
    public bool IsWaiting => card.IsRunning && !card.Progress.HasValue;
    /// <summary>
    /// Of these three, at most one is true at a time: Start when idle with a start callback,
    /// trailing stop when running with one, inline stop when running without one.
    /// </summary>
    public bool ShowsStart => start != null && !card.IsRunning;
    public bool ShowsTrailingStop => start != null && card.IsRunning;
    public bool ShowsInlineStop => start == null && card.IsRunning;
    public bool CanStart { get => canStart; set => Set(ref canStart, value); }

    public BusyAction? Action => action;
    public string ActionTitle => actionTitle;

    public bool ShowsAction { get => showsAction; set => Set(ref showsAction, value); }

    public void Show(ResultCard shown)
    {
        // A card equal to the current one, by ResultCard's ==, changes nothing and raises no
        // notifications.
        if (shown == card)
            return;
        card = shown;
        // CanStart and ShowsAction are left out because they are set from outside, not read from
        // the card.
        Raise(nameof(Title), nameof(Detail), nameof(HasDetail), nameof(Hint), nameof(HasHint), nameof(IsWarning), nameof(IsRunning), nameof(Progress), nameof(IsWaiting),
            nameof(ShowsStart), nameof(ShowsTrailingStop), nameof(ShowsInlineStop));
    }

    /// <summary>
    /// Does nothing when no start callback was given.
    /// </summary>
    public void Start() => start?.Invoke();

    public void Stop() => stopAction();
}
