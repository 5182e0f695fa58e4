namespace ObdaRix.Text;

/// <summary>
/// The feedback prompt: its question, the thumbs-up and thumbs-down answers, the follow-up for each, and the
/// feedback email's subject and body.
/// </summary>
public sealed class ReviewPromptText(TextCatalog text)
{
    /// <summary>
    /// The glyphs are joined in code rather than stored in each language's text, so every language
    /// shows the same ones.
    /// </summary>
    private const string ThumbsUp = "\U0001F44D";
    private const string ThumbsDown = "\U0001F44E";

    public string Title => text.Get("win.reviewPrompt.title");

    /// <summary>Thumbs up glyph left in as-is; the label next to it is the language's word.</summary>
    public string Yes => ThumbsUp + "  " + text.Get("win.reviewPrompt.yes");

    /// <summary>Same.</summary>
    public string NotReally => ThumbsDown + "  " + text.Get("win.reviewPrompt.notReally");
    public string Thanks => text.Get("win.reviewPrompt.thanks");
    public string LeaveReview => text.Get("win.reviewPrompt.leaveReview");
    public string Sorry => text.Get("win.reviewPrompt.sorry");
    public string SendFeedback => text.Get("win.reviewPrompt.sendFeedback");
    public string MailSubject => text.Get("win.reviewPrompt.mailSubject");

    /// <summary>The email's body, with the app version and the Windows version filled in.</summary>
    public string MailBody(string appVersion, string windowsVersion) =>
        text.Get("win.reviewPrompt.mailBody").ReplaceLineEndings("\n")
            .Replace("{version}", appVersion)
            .Replace("{os}", "Windows " + windowsVersion);
}
