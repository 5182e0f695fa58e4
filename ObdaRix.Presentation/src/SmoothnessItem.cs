/*
 * Holds one display's smoothness card for the view. Show takes the latest state, keeps the display
 * name for the messages, hands the card lines to the ResultCardItem and updates the share
 * question. Each user action, from checking and stopping to sharing and answering, goes to the
 * SmoothnessActions with this display's id. The share view is compared with the last one, so its
 * properties are announced only when it changes.
 */
namespace ObdaRix.Presentation;

using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

/// <summary>One display's smoothness, as the card that shows it holds it.</summary>
public sealed class SmoothnessItem : Observable
{
    private readonly InstallationId display;
    private readonly Words words;
    private readonly SmoothnessLines lines;
    private readonly SmoothnessActions actions;
    private readonly BusyAction shareResult;
    private bool canCheck;
    private string displayName = "";
    private ShareView view = ShareView.None;

    public SmoothnessItem(InstallationId display, Words words, SmoothnessLines lines, SmoothnessActions actions)
    {
        this.display = display;
        this.words = words;
        this.lines = lines;
        this.actions = actions;
        // Accepting the question and sharing the result each have their own BusyAction, and both
        // are disallowed while a share is sending.
        Accept = new BusyAction(() => actions.Answer(display, true));
        shareResult = new BusyAction(() => actions.Share(display));
        // The card's stop button stops the check with no reading.
        Card = new ResultCardItem(
            words.Smoothness.Title,
            words.Shell.Stop,
            () => actions.Stop(display, null),
            "",
            null,
            shareResult,
            words.Smoothness.Share);
    }

    public SmoothnessText Text => words.Smoothness;

    public string Cancel => words.Settings.Cancel;

    public ResultCardItem Card { get; }

    public bool CanCheck
    {
        get => canCheck;
        private set => Set(ref canCheck, value);
    }

    /// <summary>
    /// Uses the name given to the last Show call.
    /// </summary>
    public string MotionMessage => Text.MotionMessage(displayName);

    public BusyAction Accept { get; }

    public bool ShowsAsk => view.ShowsAsk;

    public string AskMessage => Text.ShareAskMessage(displayName);

    public bool CanDecline => !view.IsSending;

    public bool IsShared => view.IsShared;

    public string ShareFailure => view.Failure;

    public bool HasShareFailure => view.Failure.Length > 0;

    /// <summary>Tells the card how its display stands now.</summary>
    /// <param name="smoothness">Its smoothness, or null.</param>
    /// <param name="name">What to call the display in words.</param>
    /// <param name="checkingOther">The other display now being checked, or empty.</param>
    /// <param name="now">Now.</param>
    public void Show(DisplaySmoothness? smoothness, string name, string checkingOther, DateTimeOffset now)
    {
        displayName = name;
        // A missing smoothness counts as not checkable.
        CanCheck = smoothness?.CanCheck == true;
        Card.Show(lines.Card(smoothness, name, checkingOther, now));
        ShowShare(smoothness?.Share);
    }

    /// <summary>Checks this display.</summary>
    public void Check() => actions.Check(display);

    /// <summary>Declines the question it asked.</summary>
    public void Decline() => actions.Answer(display, false);

    private void ShowShare(SmoothnessShareState? state)
    {
        var next = lines.Share(state);

        // Nothing changes and nothing is raised when lines.Share gives a view equal to the last
        // one.
        if (next == view)
        {
            return;
        }

        view = next;
        // The card's share button shows only when the share view calls for it.
        Card.ShowsAction = next.ShowsButton;
        // While sending, neither accept nor share can be pressed again.
        Accept.IsAllowed = shareResult.IsAllowed = !next.IsSending;
        Raise(nameof(ShowsAsk), nameof(AskMessage), nameof(CanDecline), nameof(IsShared), nameof(ShareFailure), nameof(HasShareFailure));
    }
}
