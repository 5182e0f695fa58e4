using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Decides whether the app is usable and whether the Pro features are. These two are decided
/// separately: a signed-out person may use the app for an hour while setup is open, while an
/// expired signed-in account is blocked.
/// </summary>
/// <remarks>
/// Nothing here reads a clock or talks to a backend — every input is handed in, so the whole
/// policy is a pure function of its inputs and can be tested without either.
/// </remarks>
public static class AccessPolicy
{
    /// <summary>How long a cached answer is trusted once the backend cannot be reached.</summary>
    public static readonly TimeSpan OfflineLimit = TimeSpan.FromDays(30);

    /// <summary>How close to the deadline the warning of it starts.</summary>
    private static readonly TimeSpan OfflineNoticePeriod = TimeSpan.FromDays(7);

    /// <summary>
    /// The free app a signed-out person may use before it asks for sign-in.
    /// </summary>
    public static readonly TimeSpan PictureTimeBeforeSignIn = TimeSpan.FromMinutes(60);

    /// <summary>
    /// What blocks the app, or <c>null</c> when nothing does.
    /// </summary>
    /// <param name="isSignedIn">Whether an account is signed in.</param>
    /// <param name="snapshot">
    /// The last account answer, or <c>null</c> when none has ever been obtained.
    /// </param>
    /// <param name="pictureTimeUsed">How much of the free hour has been used.</param>
    /// <param name="isOnboardingOpen">
    /// Whether setup has not finished. While it is open, a signed-out person is not asked to
    /// sign in; only the used-up hour blocks them.
    /// </param>
    public static AccessBlock? Block(
        bool isSignedIn,
        EntitlementSnapshot? snapshot,
        TimeSpan pictureTimeUsed,
        bool isOnboardingOpen,
        DateTimeOffset now)
    {
        // A signed-out person is decided before the snapshot is looked at, so a stale or missing
        // snapshot never blocks someone who is not signed in.
        if (!isSignedIn)
        {
            // Setup is what asks the member to sign in, so while it is open only the used-up
            // hour blocks them.
            if (isOnboardingOpen)
            {
                // The hour is spent once the used time reaches it exactly: 60 minutes used blocks,
                // 59 minutes 59 seconds does not.
                return pictureTimeUsed >= PictureTimeBeforeSignIn ? AccessBlock.PictureTimeUsedUp : null;
            }

            // Outside setup, a signed-out person is asked to sign in whatever time is left of the
            // hour.
            return AccessBlock.SignedOut;
        }

        // The limit is counted from the snapshot's issue time, so an answer issued 30 days ago
        // blocks, and one issued 29 days and 23 hours ago does not.
        if (snapshot is null || now - snapshot.IssuedAt >= OfflineLimit)
        {
            return AccessBlock.VerificationRequired;
        }

        // A trial with no end date never expires here; only an explicit Expired state or a passed
        // trial end does.
        bool hasExpired = snapshot.State == EntitlementState.Expired
                          || (snapshot is { State: EntitlementState.Trial, TrialEndsAt: not null } && now >= snapshot.TrialEndsAt.Value);

        return hasExpired ? AccessBlock.TrialEnded : null;
    }

    /// <summary>
    /// Whether the Pro features may be used.
    /// </summary>
    /// <param name="block">What blocks the app, or <c>null</c> when nothing does.</param>
    /// <param name="snapshot">The last account answer, or <c>null</c> when none has been obtained.</param>
    /// <param name="triesProBeforeAccount">
    /// Whether the member is being shown Pro before being asked to sign in. It is the answer
    /// only while there is no account answer.
    /// </param>
    /// <remarks>
    /// This is the coarse answer, with no screen in mind — see <see cref="ProFeatures"/> for
    /// how a screen reads it. Pro is allowed when nothing blocks and either the tier is Pro or
    /// <see cref="ProEnd"/> is still ahead.
    /// </remarks>
    public static bool AllowsProFeatures(AccessBlock? block, EntitlementSnapshot? snapshot, bool triesProBeforeAccount, DateTimeOffset now)
    {
        // Any block, including the offline one, takes Pro away even from a Pro tier.
        if (block is not null)
        {
            return false;
        }

        // A Pro tier allows Pro with no end date; otherwise Pro lasts while ProEnd is strictly
        // ahead, and a null ProEnd compares as false.
        return snapshot is null
            ? triesProBeforeAccount
            : snapshot.Tier == LicenceTier.Pro || ProEnd(snapshot) > now;
    }

    /// <summary>
    /// Whether the console screen may be on: the developer has switched it on and Pro is
    /// unlocked right now. The trial running out, or signing out, locks it again, and the
    /// switch stays where it was for the next time Pro is unlocked.
    /// </summary>
    /// <remarks>
    /// This is the one place the switch and Pro combine. Everything that restores, remembers,
    /// shows or hides the console screen asks it rather than reading the switch directly, so
    /// the two answers cannot drift apart.
    /// </remarks>
    public static bool AllowsConsoleScreen(EntitlementSnapshot? published, bool isSwitchedOn, DateTimeOffset now)
        => isSwitchedOn
           // Asked of the published account answer, not of setup: the Console is a paid
           // screen, so it needs an account answer that allows Pro.
           && published is not null
           && AllowsProFeatures(Block(true, published, TimeSpan.Zero, false, now), published, false, now);

    /// <summary>
    /// The latest moment Pro reaches, or <c>null</c> when it reaches none. Not checked
    /// against the clock: once this is in the past Pro has ended.
    /// </summary>
    /// <remarks>
    /// The single rule <see cref="AllowsProFeatures"/>, <see cref="ProFeatures"/> and
    /// <see cref="NextChange"/> all read, so they cannot disagree.
    /// </remarks>
    public static DateTimeOffset? ProEnd(EntitlementSnapshot snapshot) => snapshot.State switch
    {
        EntitlementState.Trial => snapshot.TrialEndsAt,

        // A licence has Pro up to the later of the trial's end and the Pro trial's end.
        EntitlementState.Licensed => Later(snapshot.TrialEndsAt, snapshot.ProTrialEndsAt),

        _ => null,
    };

    /// <summary>
    /// How the Pro features look on a screen.
    /// </summary>
    /// <remarks>
    /// Allowed while <see cref="AllowsProFeatures"/> says so; upgradable for an unblocked
    /// licence without Pro; locked otherwise.
    /// </remarks>
    public static ProFeatureState ProFeatures(AccessBlock? block, EntitlementSnapshot? snapshot, bool triesProBeforeAccount,
        DateTimeOffset now)
    {
        // Allowed is checked first so a licence that currently has Pro is never shown as
        // upgradable.
        if (AllowsProFeatures(block, snapshot, triesProBeforeAccount, now))
        {
            return ProFeatureState.Allowed;
        }

        // Only an unblocked licence is offered the upgrade; a trial, an expired account or any
        // blocked state is locked.
        return block is null && snapshot is { State: EntitlementState.Licensed }
            ? ProFeatureState.Upgradable
            : ProFeatureState.Locked;
    }

    /// <summary>
    /// The number of days, rounded up, before the last good check with the account runs out,
    /// for as long as the warning of it ought to be shown — a week before — and <c>null</c> otherwise.
    /// </summary>
    /// <remarks>
    /// The rule — <see cref="OfflineLimit"/>, counted from when the account last answered — is
    /// enforced by <see cref="Block"/>. This is the distance from that same deadline before it
    /// is reached, so the app can say it is coming.
    /// </remarks>
    public static int? LicenceCheckDaysLeft(EntitlementSnapshot? snapshot, DateTimeOffset now)
    {
        // Only a licence is warned of the deadline.
        var remaining = snapshot is { State: EntitlementState.Licensed }
            ? snapshot.IssuedAt + OfflineLimit - now
            : TimeSpan.Zero;

        // Warned only inside the last seven days and not after the deadline: 7 days left warns, 7
        // days and 1 second does not, and zero or less gives null because the block has taken
        // over.
        if (remaining <= TimeSpan.Zero || remaining > OfflineNoticePeriod)
        {
            return null;
        }

        // Rounded up, so 2.1 days left reads as 3 and the last hours read as 1, never 0.
        return (int)Math.Ceiling(remaining.TotalDays);
    }

    /// <summary>
    /// When the access state is next due to change on its own, or <c>null</c> when it is not.
    /// </summary>
    /// <remarks>
    /// The earliest of the end of the <see cref="OfflineLimit"/>, the end of the trial and
    /// <see cref="ProEnd"/> that is still ahead.
    /// </remarks>
    public static DateTimeOffset? NextChange(EntitlementSnapshot? snapshot, DateTimeOffset now)
        => snapshot is null
            ? null
            : new DateTimeOffset?[]
              {
                  snapshot.IssuedAt + OfflineLimit,
                  snapshot.TrialEndsAt,
                  ProEnd(snapshot),
              }.Where(deadline => deadline > now).Min();

    /// <summary>The later of the two, counting <c>null</c> as never.</summary>
    private static DateTimeOffset? Later(DateTimeOffset? first, DateTimeOffset? second)
    {
        // Both set: the later wins. One set: that one. Neither: null, so a licence with no trial
        // dates has no ProEnd.
        if (first is { } first2 && second is { } second2)
        {
            return first2 > second2 ? first2 : second2;
        }

        // Null is treated as never rather than as the earliest moment, so it cannot hide the other
        // date.
        return first ?? second;
    }
}
