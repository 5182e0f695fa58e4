using System.Globalization;

namespace ObdaRix.Text;

/// <summary>
/// The text of signing in and out, the paywall, and the account page's
/// licence status.
/// </summary>
public sealed partial class AccountText(TextCatalog text)
{
    // Signing in and out
    public string SignInTitle => text.Get("signIn.title");
    public string SignInMessage => text.Get("signIn.message");
    public string AlreadyPurchasedHint => text.Get("signIn.alreadyPurchased");
    public string ContinueWithApple => text.Get("signIn.apple");
    public string ContinueWithGoogle => text.Get("signIn.google");
    public string ContinueWithEmail => text.Get("signIn.continueWithEmail");
    public string Or => text.Get("common.or");

    public string EmailTitle => text.Get("signIn.emailTitle");
    public string EmailMessage => text.Get("signIn.emailMessage");
    public string EmailLabel => text.Get("signIn.emailLabel");
    public string EmailPlaceholder => text.Get("signIn.emailPlaceholder");
    public string SendCode => text.Get("signIn.sendCode");
    public string OtherOptions => text.Get("signIn.otherOptions");

    public string CodeTitle => text.Get("signIn.codeTitle");
    public string CodeLabel => text.Get("signIn.codeLabel");
    public string CodePlaceholder => text.Get("signIn.codePlaceholder");
    public string ResendCode => text.Get("signIn.resendCode");

    /// <summary>
    /// How long until the code can be sent again, as minutes and seconds.
    /// </summary>
    public string ResendCodeAfter(TimeSpan wait)
    {
        // The wait is rounded up so that any fraction still counts as a second, and it is floored
        // at zero so a wait already past shows 0:00 instead of a negative time. For example, 61.2
        // seconds becomes 62 and shows as "1:02".
        var seconds = Math.Max((long)Math.Ceiling(wait.TotalSeconds), 0L);
        // The seconds are always padded to two digits, but the minutes are not capped, so a wait
        // of 3,600 seconds shows as "60:00".
        return text.Format("signIn.resendCodeAfter", $"{seconds / 60}:{seconds % 60:00}");
    }

    public string DifferentEmail => text.Get("signIn.differentEmail");
    public string SignedIn => text.Get("signIn.signedIn");

    public string Continue => text.Get("common.continue");
    public string Cancel => text.Get("common.cancel");
    public string ContinueInBrowser => text.Get("win.signIn.continueInBrowser");
    public string BrowserReturn => text.Get("win.signIn.browserReturn");

    public string CodeSent(string email) => text.Format("signIn.codeMessage", email);
    public string NotAnEmail => text.Get("signIn.notAnEmail");
    public string WrongCode => text.Get("signIn.wrongCode");

    /// <summary>
    /// "That code didn't match" with how many tries are left, as one spaced
    /// phrase.
    /// </summary>
    public string WrongCodeWithAttemptsLeft(long attempts) =>
        text.Format("format.spaced", WrongCode, text.Plural("signIn.attemptsLeft", attempts));

    /// <summary>
    /// "Too many wrong codes - try again in 4 minutes", with the wait worded
    /// by the catalogue (see WaitDuration).
    /// </summary>
    public string TooManyAttempts(TimeSpan wait) =>
        text.Format("signIn.tooManyAttempts", text.WaitDuration(wait));
    public string CodeExpired => text.Get("signIn.codeExpired");
    public string NoAttemptsLeft => text.Get("signIn.noAttemptsLeft");

    /// <summary>
    /// Why the service could not be reached - no network, or its own answer
    /// failed - rather than that the code was wrong.
    /// </summary>
    public string Offline => text.Get("signIn.offline");
    public string Unavailable => text.Get("signIn.unavailable");

    public string AccountUnavailable => text.Get("account.unavailable");
    public string AccountOffline => text.Get("account.offline");

    /// <summary>
    /// What the account page says when its licence line could not be answered.
    /// </summary>
    public string Unanswered(bool isOffline) => isOffline ? AccountOffline : AccountUnavailable;

    public string Cancelled => text.Get("signIn.cancelled");

    public string Failed => text.Get("signIn.failed");
    public string DeviceLimit => text.Get("win.signIn.deviceLimit");

    /// <summary>
    /// Signed out because the account's device limit was reached, naming the
    /// limit.
    /// </summary>
    public string SignedOutByDeviceLimit(long limit) =>
        text.Plural("win.signIn.signedOutByDeviceLimit", limit);

    // The account page
    public string AccountTitle => text.Get("settings.account");
    public string Status => text.Get("account.status");
    public string Licensed => text.Get("account.licensed");
    public string UpdatesUntil => text.Get("account.updatesUntil");

    public string Edition => text.Get("account.edition");
    public string EditionStandard => text.Get("common.standard");
    /// <summary>
    /// The Pro edition's name reuses the "settings.toolbox" key, so renaming that key also renames
    /// the edition.
    /// </summary>
    public string EditionPro => text.Get("settings.toolbox");
    public string UpgradeToPro => text.Get("account.upgradeToPro");

    /// <summary>
    /// How far the updates run, as the date alone: the current culture's long
    /// date pattern with the weekday taken out.
    /// </summary>
    public static string UpdatesUntilDate(DateTimeOffset end)
    {
        var culture = CultureInfo.CurrentCulture;
        // The date is shown in UTC, so an end time close to midnight can show the day after or
        // before the local date. The format is the culture's long date pattern with the weekday
        // cut out, for example "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy".
        return end.UtcDateTime.ToString(Weekday().Replace(culture.DateTimeFormat.LongDatePattern, ""), culture);
    }

    /// <summary>
    /// The weekday is removed together with the commas, dots or spaces that follow it or, failing
    /// that, the ones before it, so no stray separator is left behind at either end.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"dddd[,.\s]*|[,\s]*dddd")]
    private static partial System.Text.RegularExpressions.Regex Weekday();

    public string NotSignedIn => text.Get("account.notSignedIn");
    public string SignInAction => text.Get("account.signIn");
    public string SignOut => text.Get("account.signOut");
    public string Manage => text.Get("account.manage");
    public string SignOutTitle => text.Get("win.account.signOutConfirmation.title");
    public string SignOutMessage => text.Get("win.account.signOutConfirmation.message");

    public string Trial => text.Get("notice.trial");

    public string Buy => text.Get("win.notice.buy");

    /// <summary>
    /// "Trial · 12 days left".
    /// </summary>
    public string TrialDaysLeft(long days) =>
        text.Pair(Trial, text.Plural("format.daysLeft", days));

    public string LicenceCheckSoon(long days) => text.Plural("notice.licenceCheck", days);

    public string PaywallTitle => text.Get("paywall.title");

    // The window's action buttons.
    public string PaywallPrice => text.Get("win.paywall.price");
    public string AlreadyPurchased => text.Get("paywall.alreadyPurchased");
    public string NotNow => text.Get("paywall.notNow");
    public string DifferentAccount => text.Get("paywall.otherAccount");

    /// <summary>
    /// Shown once a restore found no purchase - with the account named when
    /// there is one, and without it where there is none.
    /// </summary>
    public string NoPurchaseFound(string? email) =>
        email is null
            ? text.Get("win.paywall.noPurchaseFound")
            : text.Format("paywall.noPurchase", email);

    public string SignInToKeepUsing => text.Get("attention.signIn");
    public string FreeHourEnded => text.Get("attention.freeHourEnded");

    public string LicenceCheck => text.Get("attention.licenceCheck");

    public string TryAgain => text.Get("common.tryAgain");
}
