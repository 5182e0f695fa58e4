/*
 * Backs the account page. It reads the signed-in identity and entitlement snapshot from the
 * account actions, combines them with the last access block, and exposes the lines and buttons
 * that fit that state. Every change funnels into the private Show: a new computer status, signing
 * in, or signing out here or in the purchase window. That method reloads the snapshot, resets
 * actions that are no longer offered and raises every derived property. Close must be called when
 * the window goes, to cancel sign-in and detach from the shared purchase model.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ObdaRix.Presentation;

/// <summary>The sign-in, buying, upgrading and licence-check answers for the account surfaces.</summary>
public sealed class AccountSettingsViewModel : Observable
{
    private readonly StatusLines lines;
    private readonly AccountActions account;
    private EntitlementSnapshot snapshot;
    private AccessBlock? block;
    private AccountIdentity identity;

    public AccountSettingsViewModel(Words words, StatusLines lines,
        AccountActions account, PurchaseViewModel purchase)
    {
        Text = words.Account;
        this.lines = lines;
        this.account = account;
        SignIn = new SignInViewModel(words, account);
        SignIn.SignedIn += () => Show(DateTimeOffset.Now);
        Purchase = purchase;
        // Signing out inside the purchase window refreshes this page.
        Purchase.SignedOut += OnSignedOut;
        // An Unavailable outcome becomes a message that tells offline apart from other failures;
        // any other outcome yields no message.
        Manage = new BusyAction(async () => await account.Manage(CancellationToken.None) is ManageOutcome.Unavailable unavailable
            ? Text.Unanswered(unavailable.IsOffline) : null, Text.AccountUnavailable);
        Upgrade = PurchaseViewModel.Upgrade(account, Text, ProUpgradeEntryPoint.AccountTab);
        SignOut = new BusyAction(() => { account.SignOut(); Show(DateTimeOffset.Now); return Task.CompletedTask; },
            ask: () => ConfirmSignOut?.Invoke() ?? Task.FromResult(false));
        // Runs once here so every property starts from the account's current state rather than
        // from empty values.
        Show(DateTimeOffset.Now);
    }

    public AccountText Text { get; }
    public SignInViewModel SignIn { get; }
    public PurchaseViewModel Purchase { get; }
    public BusyAction Manage { get; }
    public BusyAction Upgrade { get; }
    public BusyAction SignOut { get; }

    /// <summary>Asks before the account is signed out on this computer.</summary>
    public Func<Task<bool>> ConfirmSignOut { get; set; }

    /// <summary>
    /// With only an email, Name shows the email and Detail stays empty, so the same text is not
    /// shown twice.
    /// </summary>
    public string Name => identity?.Name ?? identity?.Email ?? "";
    public string Detail => identity?.Name is null ? "" : identity.Email;
    public bool HasDetail => Detail.Length > 0;
    public bool HasIdentity => identity is not null;
    public string Status { get; private set; } = "";
    public string Note { get; private set; } = "";
    public string UpdatesUntil { get; private set; } = "";
    public bool HasUpdatesUntil => UpdatesUntil.Length > 0;
    /// <summary>A signed-in account, whatever its purchase state.</summary>
    public bool IsSignedIn => snapshot is not null;
    public bool IsSignedOut => snapshot is null;
    /// <summary>
    /// A licensed snapshot still counts as unlicensed while any access block is present.
    /// </summary>
    public bool IsLicensed => block is null && snapshot?.State == EntitlementState.Licensed;
    public string Edition => IsLicensed ? snapshot?.Tier == LicenceTier.Pro ? Text.EditionPro : Text.EditionStandard : "";
    public bool HasEdition => IsLicensed;
    public bool OffersUpgrade => IsLicensed && snapshot?.Tier == LicenceTier.Standard;
    /// <summary>Signed in, and either at the paywall or without a licence.</summary>
    public bool OffersPurchase =>
        snapshot is not null && (block is AccessBlock.TrialEnded || (block is null && snapshot.State != EntitlementState.Licensed));
    /// <summary>Signed in and at the paywall.</summary>
    public bool OffersPurchaseCheck => snapshot is not null && block is AccessBlock.TrialEnded;

    /// <summary>Shows the computer's current access state.</summary>
    public void Show(ComputerStatus status, DateTimeOffset now)
    {
        block = status.Block;
        Show(now);
    }

    /// <summary>Asks again when the page is opened — a purchase made since is not left waiting.</summary>
    public void Appeared() => account.Refresh(CancellationToken.None);

    /// <summary>Account window closed.</summary>
    public void Close()
    {
        SignIn.CancelProvider();
        Purchase.SignedOut -= OnSignedOut;
    }

    private void Show(DateTimeOffset now)
    {
        // Signed-in state is captured before the reload, so a change from signed in to signed out
        // can be seen and the sign-in flow restarted.
        var isSignedIn = IsSignedIn;
        snapshot = account.Snapshot();
        identity = account.Identity();
        // Each action that is not offered in the new state is told to Forget.
        if (!OffersPurchase) Purchase.Buy.Forget();
        if (!OffersPurchaseCheck) Purchase.Forget();
        if (!OffersUpgrade) Upgrade.Forget();
        if (IsSignedOut) Manage.Forget();
        if (isSignedIn && IsSignedOut) SignIn.Restart();
        Status = lines.AccountLine(snapshot, block, now);
        // The note warns of an upcoming licence check only when nothing blocks and AccessPolicy
        // reports a number of days left.
        Note = block is not null || AccessPolicy.LicenceCheckDaysLeft(snapshot, now) is not { } days
            ? "" : Text.LicenceCheckSoon(days);
        UpdatesUntil = IsLicensed && UpdatesPeriod.EndDate(snapshot) is { } end ? AccountText.UpdatesUntilDate(end) : "";
        Raise(nameof(Name), nameof(Detail), nameof(HasDetail), nameof(HasIdentity), nameof(Status), nameof(Note),
            nameof(UpdatesUntil), nameof(HasUpdatesUntil), nameof(IsSignedIn), nameof(IsSignedOut), nameof(IsLicensed),
            nameof(Edition), nameof(HasEdition), nameof(OffersUpgrade), nameof(OffersPurchase), nameof(OffersPurchaseCheck));
    }

    private void OnSignedOut() => Show(DateTimeOffset.Now);
}
