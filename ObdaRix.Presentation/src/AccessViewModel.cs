/*
 * Chooses which of three gate screens to show (paywall, licence check or sign-in) from the current
 * access block, and reports each change of screen to the analytics callback. Show is fed every new
 * block: a switch to sign-in restarts the sign-in flow, and a null block raises Closed. The
 * buttons first record the paywall choice on the account, then hand off to the shared purchase
 * model. Close must be called when the screen goes away, to cancel the sign-in provider and detach
 * from the purchase model's SignedOut.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using System;
using System.Threading;

namespace ObdaRix.Presentation;

/// <summary>
/// The gate's own screen: the upgrade, the yearly check, or signing in again.
/// </summary>
public sealed class AccessViewModel : Observable
{
    private readonly AccountActions account;
    private readonly System.Action<AnalyticsScreen> appeared;
    private AccessBlock? block;

    public AccessViewModel(Words words, AccountActions account, PurchaseViewModel purchase,
        AccessBlock? block, System.Action<AnalyticsScreen> appeared)
    {
        Text = words.Account; this.account = account; this.block = block; this.appeared = appeared;
        SignIn = new SignInViewModel(words, account);
        Purchase = purchase;
        // Buy and Verify log the paywall choice before delegating, so the choice is recorded
        // before the purchase or verification starts.
        Buy = new BusyAction(() => { account.PaywallChose(PaywallChoice.Buy); return Purchase.BuyFrom(PurchaseEntryPoint.Paywall); });
        Verify = new BusyAction(() => { account.PaywallChose(PaywallChoice.AlreadyPurchased); return Purchase.Verify.RunAsync(); });
        CheckLicence = new BusyAction(
            async () => PurchaseViewModel.Unanswered(await account.Refresh(CancellationToken.None), Text),
            Text.AccountUnavailable);
        SignIn.SignedIn += () => Closed?.Invoke();
        Purchase.SignedOut += OnSignedOut;
    }

    public event System.Action Closed;

    public AccountText Text { get; }
    public SignInViewModel SignIn { get; }
    public PurchaseViewModel Purchase { get; }
    public BusyAction CheckLicence { get; }
    public BusyAction Buy { get; }
    public BusyAction Verify { get; }

    public bool IsPaywall => block == AccessBlock.TrialEnded;
    public bool IsLicenceCheck => block == AccessBlock.VerificationRequired;
    /// <summary>
    /// Any other block, including PictureTimeUsedUp and SignedOut, shows sign-in.
    /// </summary>
    public bool IsSignIn => !IsPaywall && !IsLicenceCheck;

    public string Title => block switch
    {
        AccessBlock.TrialEnded => Text.PaywallTitle,
        AccessBlock.VerificationRequired => Text.LicenceCheck,
        AccessBlock.PictureTimeUsedUp => Text.FreeHourEnded,
        AccessBlock.SignedOut => Text.SignInToKeepUsing,
        _ => "",
    };

    public bool HasTitle => Title.Length > 0;

    public AnalyticsScreen Screen =>
        IsPaywall ? AnalyticsScreen.Paywall : IsLicenceCheck ? AnalyticsScreen.LicenceCheck : AnalyticsScreen.SignIn;

    /// <summary>
    /// Shows the current block, or closes once nothing blocks any longer.
    /// </summary>
    public void Show(AccessBlock? current)
    {
        // A null block closes the screen only if a block was being shown; the stored block itself
        // is left unchanged.
        if (current is not { } fresh)
        {
            if (block is not null) Closed?.Invoke();
            return;
        }
        // The screen is read before and after the change. Going from TrialEnded to SignedOut moves
        // from paywall to sign-in, so sign-in restarts and the new screen is reported. Going from
        // PictureTimeUsedUp to SignedOut stays on sign-in, so only the title refreshes.
        var shownAmong = Screen;
        block = current;
        if (IsSignIn && shownAmong != AnalyticsScreen.SignIn) SignIn.Restart();
        Raise(nameof(IsPaywall), nameof(IsLicenceCheck), nameof(IsSignIn), nameof(Title), "HasTitle");
        if (Screen != shownAmong) Appeared();
    }

    /// <summary>Reports the screen shown; the paywall also asks for a fresh licence.</summary>
    public void Appeared()
    {
        appeared(Screen);
        if (IsPaywall)
        {
            account.PaywallShown();
            // The refresh is started here but not awaited.
            account.Refresh(CancellationToken.None);
        }
    }

    /// <summary>Dismisses the screen.</summary>
    public void NotNow()
    {
        // Only the paywall records a Not now choice; the other screens just close.
        if (IsPaywall) account.PaywallChose(PaywallChoice.NotNow);
        Closed?.Invoke();
    }

    public void Close()
    {
        SignIn.CancelProvider();
        // The purchase model is supplied from outside, so this screen's handler is removed here
        // rather than left attached to it.
        Purchase.SignedOut -= OnSignedOut;
    }

    /// <summary>Signing out turns the screen to sign-in.</summary>
    private void OnSignedOut() => Show(AccessBlock.SignedOut);
}
