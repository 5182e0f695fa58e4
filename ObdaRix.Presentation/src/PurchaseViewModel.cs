using ObdaRix.Application;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>The Purchase sheet: updates the membership, verifies a purchase that may have happened elsewhere, or signs out.</summary>
public sealed class PurchaseViewModel : Observable
{
    private readonly AccountActions account;
    private readonly SystemActions system;
    private string noPurchase = "";

    public PurchaseViewModel(AccountText text, AccountActions account, SystemActions system)
    {
        Text = text;
        this.account = account;
        this.system = system;
        // Buy reports failures as AccountUnavailable; BuyFrom reuses the same busy state with a
        // different entry point, so both show busy together.
        Buy = new BusyAction(() => system.OpenPurchasePage(PurchaseEntryPoint.AccountTab), text.AccountUnavailable);
        Verify = new BusyAction(VerifyAsync, text.AccountUnavailable);
        // Sign-out clears the old "no purchase" message and verify state before SignedOut fires,
        // so listeners see a clean sheet; its failure text is empty.
        DifferentAccount = new BusyAction(() => { account.SignOut(); Forget(); SignedOut?.Invoke(); return Task.CompletedTask; }, "");
    }

    /// <summary>Raised once the member has signed out to use a different account.</summary>
    public event Action? SignedOut;

    public AccountText Text { get; }
    public BusyAction Buy { get; }

    /// <summary>Open the store from the given entry point, busy while it opens.</summary>
    public Task BuyFrom(PurchaseEntryPoint entryPoint) => Buy.RunAsync(() => system.OpenPurchasePage(entryPoint));

    public BusyAction Verify { get; }
    public BusyAction DifferentAccount { get; }

    /// <summary>Why verifying found no purchase on the account, said in words; empty when nothing said.</summary>
    public string NoPurchase
    {
        get => noPurchase;
        // FoundNoPurchase is derived from this field, so it is raised only when the text actually
        // changes.
        private set { if (Set(ref noPurchase, value)) Raise(nameof(FoundNoPurchase)); }
    }

    public bool FoundNoPurchase => noPurchase.Length > 0;

    /// <summary>Starting over for another account.</summary>
    public void Forget()
    {
        NoPurchase = "";
        Verify.Forget();
    }

    private async Task<string?> VerifyAsync()
    {
        // Cleared first so an earlier answer never lingers while the new check runs or after it
        // fails.
        NoPurchase = "";
        var answer = await account.VerifyPurchase(default);
        // Only a refresh that succeeded yet left the account short of Pro counts as "no purchase";
        // an unavailable answer says nothing here.
        if (answer is EntitlementRefresh.Refreshed { Snapshot.State: not EntitlementState.Licensed })
            NoPurchase = Text.NoPurchaseFound(account.Identity()?.Email);
        // Null means answered; otherwise the offline or unreachable wording for the busy action to
        // show.
        return Unanswered(answer, Text);
    }

    public static string? Unanswered(EntitlementRefresh answer, AccountText text)
        => answer is EntitlementRefresh.Unavailable u ? text.Unanswered(u.IsOffline) : null;

    /// <summary>Starts the upgrade to Pro from the given entry point, saying why when the account could not be reached.</summary>
    public static BusyAction Upgrade(AccountActions account, AccountText text, ProUpgradeEntryPoint entryPoint)
        => new(async () =>
        {
            // Only an unavailable checkout yields words; every other outcome is treated as
            // answered.
            if (await account.Upgrade(entryPoint, default) is CheckoutOutcome.Unavailable gone)
                return text.Unanswered(gone.IsOffline);
            return null;
        }, text.AccountUnavailable);
}
