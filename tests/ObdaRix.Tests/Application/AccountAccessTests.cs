using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

/// <summary>Job 36, keeping the licence current: the account answer decides what blocks and whether Pro is on.</summary>
public sealed class AccountAccessTests
{
    private static readonly DateTimeOffset Now = DateTimeOffset.UnixEpoch;

    public static TheoryData<bool, EntitlementSnapshot?, AccessBlock?, ProFeatureState> Answers => new()
    {
        { false, null, AccessBlock.SignedOut, ProFeatureState.Locked },
        { true, new(EntitlementState.Licensed, null, Now, Now, LicenceTier.Pro), null, ProFeatureState.Allowed },
        { true, new(EntitlementState.Licensed, null, Now), null, ProFeatureState.Upgradable },
        { true, new(EntitlementState.Trial, Now - TimeSpan.FromDays(1), Now - TimeSpan.FromDays(2)), AccessBlock.TrialEnded, ProFeatureState.Locked },
        { true, new(EntitlementState.Licensed, null, Now - AccessPolicy.OfflineLimit, Now, LicenceTier.Pro), AccessBlock.VerificationRequired, ProFeatureState.Locked },
    };

    [Theory]
    [MemberData(nameof(Answers))]
    public void The_account_answer_decides_the_block_and_Pro(bool signedIn, EntitlementSnapshot? snapshot, AccessBlock? block, ProFeatureState pro)
    {
        var backend = new Backend { IsSignedIn = signedIn, CachedSnapshot = snapshot };
        (AccessBlock? Block, ProFeatureState Pro) told = (null, ProFeatureState.Locked);
        var account = new AccountUseCases(backend, new Fakes.SecureStore(), new Fakes.Settings(), new Fakes.Clock(),
            new Analytics(), Fakes.Null<ILog>(), new ComputerStatusBoard(), (b, _, p) => told = (b, p));

        account.FinishOnboarding(false);

        Assert.Equal((block, pro), told);
    }

    [Fact]
    public void A_watched_purchase_is_confirmed_once_when_the_account_holds_it()
    {
        var backend = new Backend { IsSignedIn = true, CachedSnapshot = new(EntitlementState.Trial, Now + TimeSpan.FromDays(5), Now) };
        var analytics = new Analytics();
        var account = new AccountUseCases(backend, new Fakes.SecureStore(), new Fakes.Settings(), new Fakes.Clock(),
            analytics, Fakes.Null<ILog>(), new ComputerStatusBoard(), (_, _, _) => { });

        account.PurchasePageOpened();
        account.VerifyPurchaseAsync(CancellationToken.None).Wait();
        backend.CachedSnapshot = new(EntitlementState.Licensed, null, Now, Now);
        account.VerifyPurchaseAsync(CancellationToken.None).Wait();
        account.VerifyPurchaseAsync(CancellationToken.None).Wait();

        Assert.Single(analytics.Events.OfType<AnalyticsEvent.LicenceConfirmed>());
    }

    private sealed class Analytics : IAnalyticsRecorder
    {
        public List<AnalyticsEvent> Events { get; } = [];
        public void Record(AnalyticsEvent analyticsEvent) => Events.Add(analyticsEvent);
    }

    private sealed class Backend : IAccountBackend
    {
        public bool IsSignedIn { get; set; }
        public EntitlementSnapshot? CachedSnapshot { get; set; }
        public AccountIdentity? Identity => null;

        public Task<EntitlementRefresh> RefreshAsync(EntitlementRequest request, CancellationToken cancellation) =>
            Task.FromResult<EntitlementRefresh>(new EntitlementRefresh.Refreshed(CachedSnapshot!));

        public Task<CodeRequestOutcome> RequestCodeAsync(string email, CancellationToken cancellation) => Task.FromResult(new CodeRequestOutcome(null, TimeSpan.Zero));
        public Task<SignInOutcome> VerifyCodeAsync(string email, string code, CancellationToken cancellation) => Task.FromResult<SignInOutcome>(null!);
        public Task<SignInOutcome> SignInWithProviderAsync(SignInMethod provider, Action browserAnswered, CancellationToken cancellation) => Task.FromResult<SignInOutcome>(null!);
        public Task<CheckoutOutcome> OpenCheckoutAsync(CheckoutProduct product, CancellationToken cancellation) => Task.FromResult<CheckoutOutcome>(new CheckoutOutcome.Opened());
        public Task<ManageOutcome> OpenManagePageAsync(CancellationToken cancellation) => Task.FromResult<ManageOutcome>(null!);
        public void SignOut() => IsSignedIn = false;
    }
}
