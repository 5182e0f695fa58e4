using ObdaRix.Domain;
namespace ObdaRix.Application;

/// Asks buyers who have used the app for two weeks whether it works, then points
/// the ones who like it at a review and the others at the support address.
/// Both answers are sent — without that there is no way of learning what people say.
public sealed class ReviewPrompt
{
    /// Not asked within two weeks of first use.
    public static readonly TimeSpan WaitAfterFirstUse = TimeSpan.FromDays(14);

    /// <summary>
    /// Used to work a trial's start back from its end date.
    /// </summary>
    private static readonly TimeSpan TrialLength = TimeSpan.FromDays(7);
    private static readonly SettingKey<DateTimeOffset?> FirstSeen = new("reviewPrompt.firstSeen", null);
    /// <summary>
    /// Defaults to Asking, so a buyer who has never answered is asked once the wait is over.
    /// </summary>
    private static readonly SettingKey<ReviewPromptStep> Answered = new("reviewPrompt.answer", ReviewPromptStep.Asking);

    /// The page people who bought the app are asked to write on.
    public const string ReviewPage = "https://www.trustpilot.com/evaluate/product.example";

    /// Where the negative people write to.
    public const string SupportAddress = "support@product.example";

    private readonly ISettingsStore settings;
    private readonly IAddressOpener opener;
    private readonly IAnalyticsRecorder analytics;

    public ReviewPrompt(ISettingsStore settings, IAddressOpener opener, IAnalyticsRecorder analytics)
    {
        this.settings = settings;
        this.opener = opener;
        this.analytics = analytics;
    }

    /// When the app was first launched.
    public void Start(DateTimeOffset now)
    {
        // Only the first launch is kept; later calls never move the date forward.
        if (settings.Read(FirstSeen) is null) settings.Write(FirstSeen, now);
    }

    public ReviewPromptStep Step(AccessBlock? block, EntitlementSnapshot? snapshot, DateTimeOffset now)
    {
        // The prompt stays hidden unless the person is a buyer, some first-use date is known, and
        // at least fourteen days have passed since it.
        if (!(IsBuyer(block, snapshot) && FirstUse(snapshot!) is { } first && now - first >= WaitAfterFirstUse))
            return ReviewPromptStep.Hidden;
        // After the wait, the stored answer decides what is shown.
        return settings.Read(Answered);
    }

    /// Someone who has access because of the purchase, and has not stopped being allowed.
    public static bool IsBuyer(AccessBlock? block, EntitlementSnapshot? snapshot) =>
        block is null && snapshot is { State: EntitlementState.Licensed };

    public void Answer(bool liked)
    {
        // The answer is stored before it is recorded, so the next step is already chosen even if
        // recording fails.
        settings.Write(Answered, liked ? ReviewPromptStep.Liked : ReviewPromptStep.NotLiked);
        analytics.Record(new AnalyticsEvent.ReviewPromptAnswered(liked));
    }

    public Task OpenReview() => Open(ReviewPage, new AnalyticsEvent.ReviewLinkOpened());

    public Task SendFeedback(string subject, string body) =>
        Open($"mailto:{SupportAddress}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body.ReplaceLineEndings("\r\n"))}",
            new AnalyticsEvent.FeedbackMailOpened());

    public static string FeedbackMail(string subject, string body) =>
        $"mailto:{SupportAddress}?subject={Uri.EscapeDataString(subject)}&body={Uri.EscapeDataString(body.ReplaceLineEndings("\r\n"))}";

    /// <summary>
    /// The earliest known date counts, and null parts are skipped. A trial ending on day 10 gives
    /// day 3, which beats a first launch on day 5. The result is null only when every part is null.
    /// </summary>
    private DateTimeOffset? FirstUse(EntitlementSnapshot snapshot) =>
        new[] { settings.Read(FirstSeen), snapshot.TrialEndsAt - TrialLength, snapshot.LicensedAt }.Min();

    private Task Open(string address, AnalyticsEvent opened)
    {
        // Can block until the person has chosen a mail client.
        return Task.Run(() =>
        {
            // If nothing could be opened, the step stays as it was, so the person can try again.
            if (!opener.Open(address)) return;
            settings.Write(Answered, ReviewPromptStep.Hidden);
            analytics.Record(opened);
        });
    }
}
