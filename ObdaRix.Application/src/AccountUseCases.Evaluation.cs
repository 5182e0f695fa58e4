using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial class AccountUseCases
{
    /// <summary>
    /// Works the access state out again from the account answer, the hour of picture time and setup,
    /// tells <see cref="accountChanged"/> when it moved, and arms the next look. Mailbox thread.
    /// </summary>
    private void Evaluate()
    {
        var now = this.clock.WallNow;
        var isSignedIn = this.backend.IsSignedIn;
        var snapshot = this.backend.CachedSnapshot;

        // The hour is counted while a signed-out person has a display showing a picture; a count
        // that starts saves itself every 30 seconds, and one that stops saves on the way out.
        var counts = !isSignedIn && this.board.Current.DisplaysShowingPicture > 0;
        var wasCounting = this.pictureTime.IsCounting;
        this.pictureTime.Count(counts);
        if (counts && !wasCounting)
        {
            this.timers.Arm(AccountTimer.PictureTimeSave, PictureTimeSaveInterval, SaveWhileCounting);
        }
        else if (!counts)
        {
            this.timers.Cancel(AccountTimer.PictureTimeSave);
        }

        var newBlock = AccessPolicy.Block(isSignedIn, snapshot, this.pictureTime.Used, IsOnboardingOpen, now);
        var newProFeatures = AccessPolicy.ProFeatures(newBlock, snapshot, this.triesProInSetup, now);

        if (newBlock == AccessBlock.PictureTimeUsedUp && this.block != AccessBlock.PictureTimeUsedUp)
        {
            this.analytics.Record(new AnalyticsEvent.PictureTimeUsedUp());
        }

        FollowPurchase(snapshot);

        var changed = newBlock != this.block || snapshot != this.entitlement || newProFeatures != this.proFeatures;
        this.block = newBlock;
        this.entitlement = snapshot;
        this.proFeatures = newProFeatures;
        if (changed)
        {
            this.accountChanged(newBlock, snapshot, newProFeatures);
        }

        if (NextEvaluation(snapshot, now) is { } next)
        {
            this.timers.Arm(AccountTimer.Evaluation, next, Evaluate);
        }
        else
        {
            this.timers.Cancel(AccountTimer.Evaluation);
        }
    }

    /// <summary>Ends the purchase watch once the account holds what was bought.</summary>
    private void FollowPurchase(EntitlementSnapshot? snapshot)
    {
        if (this.purchaseWatchEnds is null || !Holds(snapshot, this.watchedProduct))
        {
            return;
        }

        this.purchaseWatchEnds = null;
        this.timers.Cancel(AccountTimer.PurchasePoll);
        if (this.watchedProduct == CheckoutProduct.Licence)
        {
            this.analytics.Record(new AnalyticsEvent.LicenceConfirmed());
        }
    }

    /// <summary>
    /// Counts the next background refresh from now while someone is signed in; with no one signed in
    /// there is nothing to refresh. Mailbox thread.
    /// </summary>
    private void ScheduleRefresh()
    {
        if (this.backend.IsSignedIn)
        {
            this.timers.Arm(AccountTimer.Refresh, BackgroundRefreshInterval, RefreshOnSchedule);
        }
        else
        {
            this.timers.Cancel(AccountTimer.Refresh);
        }
    }

    /// <summary>
    /// Asks the account again in <see cref="PurchasePollInterval"/> while the purchase watch runs, the
    /// member is signed in and does not hold the product yet; otherwise the watch ends. Mailbox thread.
    /// </summary>
    private void SchedulePurchasePoll()
    {
        // A purchase the account already holds is confirmed here, before the watch can end unseen.
        FollowPurchase(this.backend.CachedSnapshot);
        if (this.purchaseWatchEnds is { } ends && this.clock.Now < ends
            && this.backend.IsSignedIn && !Holds(this.backend.CachedSnapshot, this.watchedProduct))
        {
            this.timers.Arm(AccountTimer.PurchasePoll, PurchasePollInterval, () =>
            {
                PollPurchase();
                SchedulePurchasePoll();
            });
        }
        else
        {
            this.purchaseWatchEnds = null;
            this.timers.Cancel(AccountTimer.PurchasePoll);
        }
    }
}
