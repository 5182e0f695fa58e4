using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>Jobs 33-37, the account: signing in, buying, managing, keeping the licence current and onboarding, through
/// <see cref="AccountUseCases"/> with the backend faked (it answers unpaid unless a test says otherwise).</summary>
public sealed class AccountAccessTests
{
    private static readonly DateTimeOffset Now = DateTimeOffset.UnixEpoch;

    /// <summary>
    /// Each account reports its block and Pro state through the callback into Told, so Told always
    /// holds the latest report.
    /// </summary>
    private sealed class Account
    {
        public Backend Backend { get; } = new();
        public Analytics Analytics { get; } = new();
        public Settings Settings { get; } = new();
        public Clock Clock { get; } = new();
        public (AccessBlock? Block, ProFeatureState Pro) Told { get; private set; } = (null, ProFeatureState.Locked);
        public AccountUseCases UseCases { get; }

        public Account(Action<Backend>? answers = null, bool onboarded = true)
        {
            // The backend answers are set before the use cases are built because the constructor
            // already reports the first state.
            answers?.Invoke(Backend);
            UseCases = new AccountUseCases(Backend, new SecureStore(), Settings, Clock, Analytics, Null<ILog>(),
                new ComputerStatusBoard(), (block, _, pro) => Told = (block, pro));
            // Onboarding is finished by default because an unfinished setup reports no block at
            // all, as the setup test shows.
            if (onboarded) UseCases.FinishOnboarding(false);
        }
    }

    /// <summary>
    /// Rows cover signed out, a Pro licence, a licence without a tier, a trial already ended, an
    /// answer exactly OfflineLimit old and the fake's unpaid answer.
    /// </summary>
    public static TheoryData<bool, EntitlementSnapshot?, AccessBlock?, ProFeatureState> Answers => new()
    {
        { false, null, AccessBlock.SignedOut, ProFeatureState.Locked },
        { true, new(EntitlementState.Licensed, null, Now, Now, LicenceTier.Pro), null, ProFeatureState.Allowed },
        { true, new(EntitlementState.Licensed, null, Now), null, ProFeatureState.Upgradable },
        { true, new(EntitlementState.Trial, Now - TimeSpan.FromDays(1), Now - TimeSpan.FromDays(2)), AccessBlock.TrialEnded, ProFeatureState.Locked },
        { true, new(EntitlementState.Licensed, null, Now - AccessPolicy.OfflineLimit, Now, LicenceTier.Pro), AccessBlock.VerificationRequired, ProFeatureState.Locked },
        { true, Backend.Unpaid, AccessBlock.TrialEnded, ProFeatureState.Locked },
    };

    [Theory]
    [MemberData(nameof(Answers))]
    public void The_account_answer_decides_the_block_and_Pro(bool signedIn, EntitlementSnapshot? snapshot, AccessBlock? block, ProFeatureState pro)
    {
        var account = new Account(backend => (backend.IsSignedIn, backend.CachedSnapshot) = (signedIn, snapshot));

        Assert.Equal((block, pro), account.Told);
    }

    [Fact]
    public void A_trial_blocks_by_itself_the_moment_it_ends()
    {
        // The trial ends two days after Now, and the answer is issued at Now so it is still fresh.
        var trial = new EntitlementSnapshot(EntitlementState.Trial, Now + TimeSpan.FromDays(2), Now);
        var account = new Account(backend => backend.CachedSnapshot = trial);
        Assert.Equal((null, ProFeatureState.Allowed), account.Told);

        // No refresh is called. The block must come from a timer set for the trial's end, which
        // fires exactly at that end.
        account.Clock.Advance(TimeSpan.FromDays(2));

        Assert.Equal((AccessBlock.TrialEnded, ProFeatureState.Locked), account.Told);
    }

    [Theory]
    [InlineData(null, true)]
    [InlineData(25, true)]
    [InlineData(1, false)]
    public void A_missing_or_day_old_answer_is_asked_for_again_on_wake(int? hoursOld, bool asks)
    {
        // A missing answer and one 25 hours old must be fetched again, but one an hour old must
        // not.
        var account = new Account(backend => backend.CachedSnapshot = hoursOld is { } age
            ? Backend.Licensed with { IssuedAt = Now - TimeSpan.FromHours(age) } : null);

        account.UseCases.RefreshIfStale();

        Assert.Equal(asks ? [EntitlementRequest.Fetch] : [], account.Backend.Refreshes);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void An_account_restored_signed_in_is_asked_again_a_day_after_launch(bool signedIn)
    {
        var account = new Account(backend => backend.IsSignedIn = signedIn);

        // One background interval after launch triggers a fetch only for an account that was
        // signed in when restored.
        account.Clock.Advance(AccountUseCases.BackgroundRefreshInterval);

        Assert.Equal(signedIn ? [EntitlementRequest.Fetch] : [], account.Backend.Refreshes);
    }

    [Fact]
    public void Signing_in_with_an_emailed_code_lifts_the_sign_in_block_and_signing_out_brings_it_back()
    {
        var account = new Account(backend => (backend.IsSignedIn, backend.CachedSnapshot, backend.Answer) = (false, null, Backend.Licensed));
        Assert.Equal(AccessBlock.SignedOut, account.Told.Block);

        Assert.Null(account.UseCases.RequestCodeAsync("anna@example.com", CancellationToken.None).Result.Refusal);
        // A wrong code is refused with 2 tries left. The fake backend accepts 424242.
        Assert.Equal(new SignInRefusal(SignInFailure.WrongCode, 2), account.UseCases.VerifyCodeAsync("anna@example.com", "111111", CancellationToken.None).Result);
        Assert.Null(account.UseCases.VerifyCodeAsync("anna@example.com", "424242", CancellationToken.None).Result);
        Assert.Null(account.Told.Block);

        account.UseCases.SignOut();

        Assert.Equal(AccessBlock.SignedOut, account.Told.Block);
        // The failed attempt is recorded before the sign-in, and the sign-in is recorded once.
        Assert.Equal([new AnalyticsEvent.SignInFailed(SignInMethod.Email, SignInFailure.WrongCode), new AnalyticsEvent.SignedIn(SignInMethod.Email, false),
            new AnalyticsEvent.SignedOut()], account.Analytics.Events);
    }

    [Fact]
    public void Buying_opens_checkout_and_the_block_lifts_once_the_account_holds_the_licence()
    {
        var account = new Account();
        Assert.Equal(AccessBlock.TrialEnded, account.Told.Block);

        Assert.IsType<CheckoutOutcome.Opened>(account.UseCases.BuyAsync(PurchaseEntryPoint.Paywall, CancellationToken.None).Result);
        // One poll while the backend still answers unpaid must leave the block in place.
        account.Clock.Advance(AccountUseCases.PurchasePollInterval);
        Assert.Equal(AccessBlock.TrialEnded, account.Told.Block);
        account.Backend.Answer = Backend.Licensed;
        account.Clock.Advance(AccountUseCases.PurchasePollInterval);
        account.UseCases.VerifyPurchaseAsync(CancellationToken.None).Wait();

        Assert.Null(account.Told.Block);
        Assert.Equal([CheckoutProduct.Licence], account.Backend.Checkouts);
        // Both the poll and the explicit verify see the licence, yet it is confirmed only once.
        Assert.Single(account.Analytics.Events.OfType<AnalyticsEvent.LicenceConfirmed>());
        Assert.Contains(new AnalyticsEvent.CheckoutOpened(PurchaseEntryPoint.Paywall), account.Analytics.Events);
    }

    [Fact]
    public void A_manage_page_that_finds_the_session_gone_signs_the_app_out()
    {
        var account = new Account(backend => (backend.CachedSnapshot, backend.Manage) = (Backend.Licensed, new ManageOutcome.SignedOut(3)));
        Assert.Null(account.Told.Block);
        // The backend loses the session only after the licence was accepted, so the sign-out must
        // come from the manage outcome.
        account.Backend.IsSignedIn = false;

        account.UseCases.ManageAsync(CancellationToken.None).Wait();

        Assert.Equal(AccessBlock.SignedOut, account.Told.Block);
        // The count carried by the manage outcome is kept for the sign-out notice.
        Assert.Equal(3, account.UseCases.DeviceLimitSignOut);
    }

    [Fact]
    public void Setup_shows_Pro_before_any_account_and_finishing_it_is_remembered()
    {
        var account = new Account(backend => (backend.IsSignedIn, backend.CachedSnapshot) = (false, null), onboarded: false);
        Assert.Equal((null, ProFeatureState.Locked), account.Told);

        // Showing the Pro page during setup opens Pro before any account exists. Finishing setup
        // brings back the signed-out block.
        account.UseCases.ProPageShown();
        Assert.Equal((null, ProFeatureState.Allowed), account.Told);
        account.UseCases.FinishOnboarding(showedProPage: true);

        Assert.Equal((AccessBlock.SignedOut, ProFeatureState.Locked), account.Told);
        Assert.False(account.UseCases.IsOnboardingOpen);
        Assert.False(account.UseCases.IsProIntroductionDue);
    }

    [Fact]
    public void An_unpaid_account_keeps_every_display_from_dialling_until_it_holds_a_licence()
    {
        var rig = new Rig();
        // The cached and the fresh answer are both unpaid, so no refresh can lift the block early.
        rig.Backend.CachedSnapshot = rig.Backend.Answer = Backend.Unpaid;
        rig.Start().Find();
        rig.Sessions.Connect(Rig.Studio);
        rig.Account.RefreshAsync(CancellationToken.None).Wait();

        Assert.Empty(rig.Engine.Dials);
        Assert.Equal(AccessBlock.TrialEnded, rig.Board.Current.Block);

        rig.Backend.Answer = Backend.Licensed;
        rig.Account.RefreshAsync(CancellationToken.None).Wait();

        Assert.Single(rig.Engine.Dials);
        Assert.Null(rig.Board.Current.Block);
    }

    [Fact]
    public void A_signed_out_computer_in_setup_shows_its_hour_of_picture_and_is_blocked_when_it_runs_out()
    {
        var rig = new Rig();
        (rig.Backend.IsSignedIn, rig.Backend.CachedSnapshot) = (false, null);
        // 59 of the 60 minutes are already spent, stored as milliseconds in a 64-bit value.
        rig.Secrets.Write("account.pictureTime", BitConverter.GetBytes((long)TimeSpan.FromMinutes(59).TotalMilliseconds));
        rig.Start().Stream();

        rig.Play(61);

        Assert.Equal(AccessBlock.PictureTimeUsedUp, rig.Board.Current.Block);
        Assert.Equal(new IdleReason.Ended(SessionEndCause.PictureTimeUsedUp), rig.Idle);
        // The used time is written back to the store, so a restart cannot grant the hour again.
        Assert.True(BitConverter.ToInt64(rig.Secrets.Values["account.pictureTime"]) >= TimeSpan.FromMinutes(60).TotalMilliseconds);
    }
}
