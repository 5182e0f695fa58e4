using System.Buffers.Binary;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The account, the entitlement and the free app's hour of picture time, reduced to the one
/// answer each surface needs.
/// </summary>
/// <remarks>
/// <para>
/// <b>One thread.</b> All state lives behind one posting mailbox
/// (<see cref="ObdaRix.Application.SerialMailbox"/>), so the access state is read and
/// written by only one thread.
/// </para>
/// <para>
/// <b>Setup's finish line.</b> Whether setup is open is read from the settings store
/// (<see cref="IsOnboardingOpen"/>), and setup tells the account while it is open whether the
/// person is being shown Pro (<see cref="ProPageShown"/>, <see cref="OnboardingClosed"/>,
/// <see cref="FinishOnboarding"/>).
/// </para>
/// <para>
/// <b>The purchase takes effect without a restart.</b> After checkout opens, a signed-in member
/// who does not yet hold what they were sent to buy is watched for a bounded spell
/// (<see cref="PurchaseWatchDuration"/>), and <see cref="VerifyPurchaseAsync"/> forces past the
/// backend's reuse of a recent answer at most once per <see cref="ForcedRefreshSpacing"/>.
/// </para>
/// </remarks>
public sealed partial class AccountUseCases : IAsyncDisposable
{
    /// <summary>
    /// Every change to the access state is posted here, so it runs on the mailbox's single thread.
    /// </summary>
    private readonly SerialMailbox mailbox;
    /// <summary>
    /// Timers deliver their callbacks through the mailbox, so they run on the same thread as the
    /// state they touch.
    /// </summary>
    private readonly MailboxTimers<AccountTimer> timers;

    /// <summary>
    /// The account side behind the service — sign-in, the refreshes that keep the
    /// entitlement current, checkout and the manage page.
    /// </summary>
    private readonly IAccountBackend backend;

    /// <summary>
    /// Where setup's own answers are kept: whether setup has finished and whether the Pro
    /// introduction has been shown. Holds no account state.
    /// </summary>
    private readonly ISettingsStore settings;

    /// <summary>
    /// Where the hour of picture time is kept — <see cref="PictureTime"/>.
    /// </summary>
    private readonly PictureTime pictureTime;

    private readonly IClock clock;

    private readonly IAnalyticsRecorder analytics;
    private readonly ComputerStatusBoard board;

    /// <summary>The most recent account answer; <c>null</c> until there is one.</summary>
    private EntitlementSnapshot? entitlement;

    /// <summary>What is blocking the app; <c>null</c> when nothing is.</summary>
    private AccessBlock? block;

    /// <summary>Raised on the service's thread with the access state after every change.</summary>
    private readonly Action<AccessBlock?, EntitlementSnapshot?, ProFeatureState> accountChanged;

    /// <summary>The last Pro features state handed out.</summary>
    private ProFeatureState proFeatures = ProFeatureState.Locked;

    /// <summary>The last time a refresh the app asked for went out.</summary>
    private MonotonicInstant? lastForcedRefresh;

    /// <summary>When watching for a purchase stops, or <c>null</c> while none is watched.</summary>
    private MonotonicInstant? purchaseWatchEnds;

    /// <summary>The product whose purchase is being watched.</summary>
    private CheckoutProduct watchedProduct;

    /// <summary>The device limit of the last sign-out it caused, or zero.</summary>
    private int deviceLimitSignOut;

    /// <summary>Whether setup is showing the person Pro before they sign in.</summary>
    private bool triesProInSetup;

    /// <summary>How often <see cref="VerifyPurchaseAsync"/> is allowed to force a refresh.</summary>
    private static readonly TimeSpan ForcedRefreshSpacing = TimeSpan.FromSeconds(30);

    /// <summary>Guards <see cref="lastForcedRefresh"/>.</summary>
    private readonly Lock forcedGate = new();

    private static readonly TimeSpan PictureTimeSaveInterval = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How often the app asks the account for an answer while it is left running.
    /// </summary>
    public static readonly TimeSpan BackgroundRefreshInterval = TimeSpan.FromHours(24);

    /// <summary>
    /// How old the cached verification may be before <see cref="RefreshIfStale"/> asks the
    /// account again.
    /// </summary>
    public static readonly TimeSpan StaleVerificationAge = TimeSpan.FromHours(24);

    /// <summary>
    /// How often the purchase is asked about while it is still going unconfirmed.
    /// </summary>
    public static readonly TimeSpan PurchasePollInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// How long the purchase is watched before giving up on it being confirmed at all.
    /// </summary>
    public static readonly TimeSpan PurchaseWatchDuration = TimeSpan.FromMinutes(10);

    /// <summary>Whether setup has finished.</summary>
    private static readonly SettingKey<bool> OnboardingFinished = new("onboarding.finished", false);

    /// <summary>Whether the Pro introduction has been shown.</summary>
    private static readonly SettingKey<bool> ProIntroductionShown = new("pro.introductionShown", false);

    public AccountUseCases(
        IAccountBackend backend,
        ISecureStore store,
        ISettingsStore settings,
        IClock clock,
        IAnalyticsRecorder analytics,
        ILog log,
        ComputerStatusBoard board,
        Action<AccessBlock?, EntitlementSnapshot?, ProFeatureState> accountChanged)
    {
        // The first evaluation, and the background refresh of an account restored signed in, are
        // posted rather than run, so they happen on the mailbox thread after construction finishes.
        this.mailbox = new SerialMailbox(log, null);
        this.timers = new MailboxTimers<AccountTimer>(clock, this.mailbox.Post);
        this.backend = backend;
        this.settings = settings;
        this.clock = clock;
        this.analytics = analytics;
        this.board = board;
        this.accountChanged = accountChanged;
        this.pictureTime = new PictureTime(store, clock);
        // Subscribed here and unsubscribed in DisposeAsync; status changes are posted to the
        // mailbox rather than handled on the raising thread.
        board.Changed += OnStatusChanged;
        this.mailbox.Post(Evaluate);
        this.mailbox.Post(ScheduleRefresh);
    }

    /// <summary>The device limit behind the last sign-out, or <c>null</c> when none caused it.</summary>
    public int? DeviceLimitSignOut
    {
        get
        {
            // Written on the mailbox thread and read from any thread, hence the volatile read;
            // zero stands for no device-limit sign-out.
            var limit = Volatile.Read(ref this.deviceLimitSignOut);
            return limit > 0 ? limit : null;
        }
    }

    /// <summary>The signed-in account's identity.</summary>
    public AccountIdentity Identity => this.backend.Identity;

    /// <summary>Whether setup has not finished.</summary>
    public bool IsOnboardingOpen => !this.settings.Read(OnboardingFinished);

    /// <summary>Whether setup has finished without the Pro introduction having been shown.</summary>
    public bool IsProIntroductionDue => !IsOnboardingOpen && !this.settings.Read(ProIntroductionShown);

    /// <summary>Asks the account to email a sign-in code.</summary>
    public async Task<CodeRequestOutcome> RequestCodeAsync(string email, CancellationToken cancellation)
    {
        var outcome = await this.backend.RequestCodeAsync(email, cancellation).ConfigureAwait(false);

        // A refused code request counts as a failed sign-in.
        if (outcome.Refusal is { } refusal)
        {
            // Only a refusal is recorded; a code that was sent is not an event.
            this.analytics.Record(new AnalyticsEvent.SignInFailed(SignInMethod.Email, refusal.Failure));
        }

        return outcome;
    }

    /// <summary>Signs in with an emailed code.</summary>
    public async Task<SignInRefusal?> VerifyCodeAsync(string email, string code, CancellationToken cancellation)
    {
        var outcome = await this.backend.VerifyCodeAsync(email, code, cancellation).ConfigureAwait(false);
        return Signed(SignInMethod.Email, outcome);
    }

    /// <summary>Signs in with a provider, in the browser, and waits for it.</summary>
    /// <remarks>
    /// <paramref name="browserAnswered"/> is handed to the backend, to be called once the
    /// provider's browser page has answered.
    /// </remarks>
    public async Task<SignInRefusal?> SignInWithProviderAsync(SignInMethod provider, Action browserAnswered, CancellationToken cancellation)
    {
        var method = provider;

        var outcome = await this.backend.SignInWithProviderAsync(provider, browserAnswered, cancellation).ConfigureAwait(false);
        return Signed(method, outcome);
    }

    /// <summary>Asks the account for a fresh answer.</summary>
    public Task<EntitlementRefresh> RefreshAsync(CancellationToken cancellation) => RequestAsync(EntitlementRequest.Fetch, cancellation);

    /// <summary>
    /// Asks the account whether a purchase has taken effect.
    /// </summary>
    /// <remarks>
    /// The backend's reuse of a recent answer is bypassed at most once per
    /// <see cref="ForcedRefreshSpacing"/>; more often, a plain fetch is asked for.
    /// </remarks>
    public Task<EntitlementRefresh> VerifyPurchaseAsync(CancellationToken cancellation)
    {
        // Defaults to a plain fetch; only the first call in each 30-second spacing upgrades it to
        // a forced refresh.
        var request = EntitlementRequest.Fetch;

        // Callers may come from any thread, so the read-and-set of the last forced time is done
        // under the lock to let only one call win each spacing.
        using (this.forcedGate.EnterScope())
        {
            var now = this.clock.Now;

            // With no earlier forced refresh, the first call always forces; e.g. calls at 0 s, 10
            // s and 31 s force, fetch and force.
            if (this.lastForcedRefresh is not { } last || now - last >= ForcedRefreshSpacing)
            {
                this.lastForcedRefresh = now;
                request = EntitlementRequest.Forced;
            }
        }

        return RequestAsync(request, cancellation);
    }

    /// <summary>Starts watching for the licence purchase to take effect.</summary>
    public void PurchasePageOpened() => Watch(CheckoutProduct.Licence);

    /// <summary>Asks the account again when the cached answer is missing or older than <see cref="StaleVerificationAge"/>.</summary>
    public void RefreshIfStale()
    {
        var cached = this.backend.CachedSnapshot;

        // Compared against wall time, since IssuedAt is a wall-clock stamp; a missing cache always
        // refreshes.
        if (cached is null || this.clock.WallNow - cached.IssuedAt > StaleVerificationAge)
        {
            _ = RefreshAsync(CancellationToken.None);
        }
    }

    /// <summary>Signs out of the account.</summary>
    public void SignOut()
    {
        // The backend is signed out at once; the access state follows on the mailbox thread.
        this.backend.SignOut();
        this.analytics.Record(new AnalyticsEvent.SignedOut());
        this.mailbox.Post(() =>
        {
            ScheduleRefresh();
            Evaluate();
        });
    }

    public ValueTask DisposeAsync()
    {
        this.board.Changed -= OnStatusChanged;
        // Run rather than Post so disposal waits for the last save and the timer cancellation to
        // finish on the mailbox thread.
        return new ValueTask(this.mailbox.Run(() =>
        {
            // A save only while counting, so the time counted since the last save is kept when the
            // app closes.
            if (this.pictureTime.IsCounting)
            {
                this.pictureTime.Save();
            }

            this.timers.CancelAll();
        }));
    }

    /// <summary>
    /// Sends a refresh to the account and applies the answer, ending the session here when the
    /// account reports it signed out.
    /// </summary>
    private async Task<EntitlementRefresh> RequestAsync(EntitlementRequest request, CancellationToken cancellation)
    {
        // Nothing to ask the account about without someone signed in.
        if (!this.backend.IsSignedIn)
        {
            // Answers signed-out without a device limit, and without ending a session, since there
            // is none.
            return new EntitlementRefresh.SignedOut(null);
        }

        // The next scheduled refresh is counted from this one.
        this.mailbox.Post(ScheduleRefresh);

        // The backend call is awaited off the mailbox; the results are posted back rather than
        // applied here.
        var refresh = await this.backend.RefreshAsync(request, cancellation).ConfigureAwait(false);

        switch (refresh)
        {
            case EntitlementRefresh.SignedOut signedOut:
                // A signed-out answer ends the session here, recording the device limit when the
                // account gave one.
                SessionEnded(signedOut.DeviceLimit);
                break;

            case EntitlementRefresh.Refreshed:
                this.mailbox.Post(Evaluate);
                break;
        }

        return refresh;
    }

    /// <summary>
    /// Records that the paywall was shown.
    /// </summary>
    public void PaywallShown() => this.analytics.Record(new AnalyticsEvent.PaywallShown());

    /// <summary>
    /// Records what the person chose in the paywall. It says nothing about whether the person
    /// then paid.
    /// </summary>
    public void PaywallChose(PaywallChoice choice) => this.analytics.Record(new AnalyticsEvent.PaywallChosen(choice));

    /// <summary>
    /// Opens checkout for the licence, and keeps watching for the purchase to actually take
    /// effect — being sent away is not the same as Pro turning on.
    /// </summary>
    /// <remarks>
    /// <paramref name="entryPoint"/> says how this one was reached; it is recorded when
    /// checkout opened.
    /// </remarks>
    public async Task<CheckoutOutcome> BuyAsync(PurchaseEntryPoint entryPoint, CancellationToken cancellation)
    {
        // Checkout here only opens the page; the licence is confirmed later by the purchase watch.
        var outcome = await CheckoutAsync(CheckoutProduct.Licence, cancellation).ConfigureAwait(false);

        if (outcome is CheckoutOutcome.Opened)
        {
            this.analytics.Record(new AnalyticsEvent.CheckoutOpened(entryPoint));
        }

        return outcome;
    }

    /// <summary>
    /// Opens checkout for the Pro upgrade — as against <see cref="BuyAsync"/>, which sells the
    /// licence.
    /// </summary>
    /// <returns>What it did; see <see cref="BuyAsync"/>.</returns>
    public async Task<CheckoutOutcome> UpgradeAsync(ProUpgradeEntryPoint entryPoint, CancellationToken cancellation)
    {
        var outcome = await CheckoutAsync(CheckoutProduct.WindowsPro, cancellation).ConfigureAwait(false);

        if (outcome is CheckoutOutcome.Opened)
        {
            this.analytics.Record(new AnalyticsEvent.ProUpgradeOpened(entryPoint));
        }

        return outcome;
    }

    /// <summary>The checkout behind both offers, which differ only in the product asked for.</summary>
    private async Task<CheckoutOutcome> CheckoutAsync(CheckoutProduct product, CancellationToken cancellation)
    {
        var outcome = await this.backend.OpenCheckoutAsync(product, cancellation).ConfigureAwait(false);

        switch (outcome)
        {
            case CheckoutOutcome.Opened:
                // Watching starts only once the page really opened; other outcomes start no watch.
                Watch(product);
                break;

            case CheckoutOutcome.AlreadyLicensed:
                // Already licensed: evaluated now rather than waited for.
                this.mailbox.Post(Evaluate);
                break;

            case CheckoutOutcome.SignedOut signedOut:
                // The session is already gone.
                SessionEnded(signedOut.DeviceLimit);
                break;
        }

        return outcome;
    }

    /// <summary>Opens the account management page for someone signed in.</summary>
    public async Task<ManageOutcome> ManageAsync(CancellationToken cancellation)
    {
        var outcome = await this.backend.OpenManagePageAsync(cancellation).ConfigureAwait(false);

        // Discovered now, and losing the session means the app's whole access state must change,
        // which this mailbox is the only thing allowed to do.
        if (outcome is ManageOutcome.SignedOut signedOut)
        {
            SessionEnded(signedOut.DeviceLimit);
        }

        return outcome;
    }

    /// <summary>Finishes setup, recording whether the Pro page was shown.</summary>
    public void FinishOnboarding(bool showedProPage)
    {
        this.mailbox.Post(() =>
        {
            // The introduction counts as shown only if it had not already ended, so an ended
            // introduction is not marked shown by setup.
            if (showedProPage && this.board.Current.ProIntroduction.GetValueOrDefault() != ProIntroductionState.Ended)
            {
                this.settings.Write(ProIntroductionShown, true);
            }

            // Setup is marked finished after the introduction flag, and then evaluated, so a
            // signed-out person who has left setup is now asked to sign in.
            this.settings.Write(OnboardingFinished, true);
            Evaluate();
        });
    }

    /// <summary>Setup is showing the person the Pro page.</summary>
    public void ProPageShown() => this.mailbox.Post(() => TryProInSetup(true));

    /// <summary>Setup was closed.</summary>
    public void OnboardingClosed() => this.mailbox.Post(() => TryProInSetup(false));

    /// <summary>Records that the Pro introduction has been shown.</summary>
    public void ProIntroductionAppeared() => this.settings.Write(ProIntroductionShown, true);

    private void TryProInSetup(bool tries)
    {
        // This flag is what stands in for Pro while there is no account answer.
        this.triesProInSetup = tries;
        Evaluate();
    }

    /// <summary>Records the end of the session and re-evaluates on the service's thread.</summary>
    private void SessionEnded(int? deviceLimit)
    {
        // Analytics are recorded on the calling thread; only the state change is posted.
        this.analytics.Record(new AnalyticsEvent.SignedOut());

        if (deviceLimit is { } limit)
        {
            this.analytics.Record(new AnalyticsEvent.SignedOutByDeviceLimit(limit));
        }

        this.mailbox.Post(() =>
        {
            // A sign-out without a device limit writes zero, clearing any earlier device-limit
            // value.
            Volatile.Write(ref this.deviceLimitSignOut, deviceLimit.GetValueOrDefault());
            ScheduleRefresh();
            Evaluate();
        });
    }

    /// <summary>
    /// Starts watching for the purchase of <paramref name="product"/> to take effect, when
    /// someone is signed in who does not hold it yet.
    /// </summary>
    private void Watch(CheckoutProduct product)
    {
        this.mailbox.Post(() =>
        {
            // Checked on the mailbox thread against the cached snapshot, so nothing is watched for
            // someone signed out or who already holds the product.
            if (this.backend.IsSignedIn && !Holds(this.backend.CachedSnapshot, product))
            {
                this.watchedProduct = product;
                // A second opening restarts the ten-minute watch and replaces the product being
                // watched.
                this.purchaseWatchEnds = this.clock.Now + PurchaseWatchDuration;
                SchedulePurchasePoll();
            }
        });
    }

    /// <summary>
    /// Whether the snapshot already holds what <paramref name="product"/> buys — Pro for the
    /// upgrade, a licence for the licence.
    /// </summary>
    private static bool Holds(EntitlementSnapshot? snapshot, CheckoutProduct product)
        => product == CheckoutProduct.WindowsPro
            ? snapshot is { Tier: LicenceTier.Pro }
            : snapshot is { State: EntitlementState.Licensed };

    /// <summary>Reads a sign-in outcome, recording it in the analytics.</summary>
    private SignInRefusal? Signed(SignInMethod method, SignInOutcome outcome)
    {
        switch (outcome)
        {
            case SignInOutcome.SignedIn signedIn:
                this.analytics.Record(new AnalyticsEvent.SignedIn(method, signedIn.IsNewAccount));
                // The device-limit clear, the reschedule and the re-evaluation are posted together
                // so they happen on the mailbox thread as one step.
                this.mailbox.Post(() =>
                {
                    // A successful sign-in clears any device-limit sign-out.
                    Volatile.Write(ref this.deviceLimitSignOut, 0);
                    ScheduleRefresh();
                    Evaluate();
                });

                return null;

            case SignInOutcome.Failed failed:
                this.analytics.Record(new AnalyticsEvent.SignInFailed(method, failed.Refusal.Failure));
                return failed.Refusal;

            default:
                // Every sign-in outcome is either signed in or failed; anything else is treated as
                // a broken contract rather than ignored.
                throw new InvalidOperationException($"Unknown sign-in outcome {outcome}");
        }
    }

    /// <summary>Handles a change on the status board.</summary>
    private void OnStatusChanged(ComputerStatus status)
    {
        // Any status change is posted; the handler itself does no work on the raising thread.
        this.mailbox.Post(Evaluate);
    }

    /// <summary>Writes the counted picture time back while it is being used, then reschedules itself.</summary>
    private void SaveWhileCounting()
    {
        // Stops rescheduling itself once counting ends, so no save timer outlives the count.
        if (!this.pictureTime.IsCounting)
        {
            return;
        }

        this.pictureTime.Save();
        // Re-armed after each save, so saves come every 30 seconds and at most 30 seconds of
        // counted time can be lost.
        this.timers.Arm(AccountTimer.PictureTimeSave, PictureTimeSaveInterval, SaveWhileCounting);
    }

    /// <summary>
    /// How long until <see cref="Evaluate"/> next needs to look, or <c>null</c> for not at all.
    /// </summary>
    /// <remarks>
    /// Without an account answer, the rest of the hour while it is counting; otherwise the
    /// time to <see cref="AccessPolicy.NextChange"/>.
    /// </remarks>
    private TimeSpan? NextEvaluation(EntitlementSnapshot? snapshot, DateTimeOffset now)
    {
        if (snapshot is null)
        {
            // With no account answer, the next look is when the hour runs out: 45 minutes used
            // gives 15.
            var remaining = AccessPolicy.PictureTimeBeforeSignIn - this.pictureTime.Used;

            // Nothing to wait for when the count is stopped or the hour is already spent.
            return this.pictureTime.IsCounting && remaining > TimeSpan.Zero
                ? remaining
                : null;
        }

        if (AccessPolicy.NextChange(snapshot, now) is not { } at)
        {
            return null;
        }

        // NextChange only returns deadlines after now, so this is always positive.
        return at - now;
    }

    private void RefreshOnSchedule()
    {
        _ = RefreshAsync(CancellationToken.None);
    }

    private void PollPurchase()
    {
        _ = RefreshAsync(CancellationToken.None);
    }

    private enum AccountTimer
    {
        Evaluation,
        PictureTimeSave,
        Refresh,
        PurchasePoll,
    }
}

/// <summary>
/// The hour of picture time a signed-out computer may use, kept in the secure store.
/// </summary>
/// <remarks>
/// Starts, stops and every reading happen on the account service's thread. The stored record
/// is the whole of what carries over between runs, and the running figure is what this
/// computer has counted since. A missing or unreadable record counts as none used.
/// </remarks>
internal sealed partial class PictureTime(ISecureStore store, IClock clock)
{
    /// <summary>The record name, chosen where the record is kept.</summary>
    public const string RecordName = "account.pictureTime";

    /// <summary>What the record held when this run of picture time began; <c>null</c> until it has been read.</summary>
    private TimeSpan? stored;

    /// <summary>When this run of picture time began, or <c>null</c> while it is not being used.</summary>
    private MonotonicInstant? countingSince;

    /// <summary>The running total, stored and running together.</summary>
    public TimeSpan Used => Stored() + (this.countingSince is { } since ? clock.Now - since : TimeSpan.Zero);

    /// <summary>Starts or stops the count.</summary>
    public void Count(bool counting)
    {
        // Starting an already running count, or stopping a stopped one, changes nothing, so the
        // start time is never reset mid-run.
        if (counting && this.countingSince is null)
        {
            this.countingSince = clock.Now;
        }
        else if (!counting && this.countingSince is not null)
        {
            // Saved before the running count is dropped, so the time since it started is not lost.
            Save();
            this.countingSince = null;
        }
    }

    /// <summary>Writes the count through, so the figure survives how this run ends.</summary>
    public void Save()
    {
        // Read once, so the figure written and the figure kept are the same; fractions of a
        // millisecond are cut off.
        var used = Used;
        var millis = new byte[8];
        BinaryPrimitives.WriteInt64LittleEndian(millis, (long)used.TotalMilliseconds);

        // Only a successful write moves the stored figure on and restarts the running count.
        if (store.Write(RecordName, millis))
        {
            this.stored = used;
            // After a successful write the running count restarts now, so the time just saved is
            // not counted twice.
            this.countingSince = this.countingSince is null ? null : clock.Now;
        }
    }

    /// <summary>What was stored when this run of counting began, read the first time it is needed.</summary>
    private TimeSpan Stored()
    {
        if (this.stored is { } taken)
        {
            return taken;
        }

        // Read only on first use; later calls return the figure held in memory.
        var millis = store.Read(RecordName).Value;

        // Anything but eight bytes counts as none used, and a negative stored figure is clamped to
        // zero.
        this.stored = millis is { Length: 8 } ? TimeSpan.FromMilliseconds(Math.Max(0, BinaryPrimitives.ReadInt64LittleEndian(millis))) : TimeSpan.Zero;
        return this.stored.Value;
    }
}

/// <summary>How long a licence runs from when it was granted.</summary>
public static class UpdatesPeriod
{
    /// <summary>The number of months the licence runs from when it was granted.</summary>
    public const int IncludedMonths = 24;

    /// <summary>When the licence runs to — two years from LicensedAt, or <c>null</c> while there is no licence.</summary>
    /// <remarks>
    /// Given in UTC.
    /// </remarks>
    public static DateTimeOffset? EndDate(EntitlementSnapshot? snapshot)
        => snapshot is { State: EntitlementState.Licensed, LicensedAt: { } start } ? start.ToUniversalTime().AddMonths(IncludedMonths) : null;
}
