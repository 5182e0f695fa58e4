using System.Net.Http;
using System.Text.Json;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Owns the account session: the bearer token the backend issued at
/// sign-in and the verified entitlement snapshot that came with it. Both
/// live under the <see cref="RecordName"/> record.
/// </summary>
public sealed class WindowsAccountBackend : IAccountBackend, IDisposable
{
    /// <summary>The secure-store record the session is kept under.</summary>
    public const string RecordName = "account.session";

    private readonly ISecureStore store;
    private readonly ILog log;
    private readonly HttpClient http;
    private readonly BackendClient client;
    private readonly SnapshotVerifier verifier;
    private readonly DeviceDescription device;
    private readonly Func<Uri, bool> openBrowser;
    private readonly AppleSignIn? apple;
    private readonly GoogleSignIn? google;

    // Read from every caller's thread with no lock; written under gate.
    // A reference store is atomic, so a reader sees the old or the new
    // state, never a torn one.
    private volatile SignedInState? current;

    /// <summary>
    /// Every change to current happens under this lock together with its store write or delete, so
    /// two writers cannot leave memory and the record disagreeing.
    /// </summary>
    private readonly Lock gate = new();

    /// <summary>
    /// Cookies are off, so only the bearer token identifies a session. Pooled connections are
    /// recycled every five minutes so a long-running app picks up DNS changes, and the first retry
    /// waits one second.
    /// </summary>
    public WindowsAccountBackend(
        AccountConfiguration configuration,
        ComputerIdentity computer,
        ISecureStore store,
        ILog log,
        Func<Uri, bool> openBrowser)
        : this(
            configuration,
            store,
            log,
            new SocketsHttpHandler
            {
                UseCookies = false,
                PooledConnectionLifetime = TimeSpan.FromMinutes(5),
            },
            DeviceDescription.Of(computer, log),
            openBrowser,
            TimeSpan.FromSeconds(1))
    {
    }

    /// <summary>
    /// A test reaches in through this: the handler stands in for the network,
    /// so the canned answers visit the real client, verifier and decoding.
    /// </summary>
    internal WindowsAccountBackend(
        AccountConfiguration configuration,
        ISecureStore store,
        ILog log,
        HttpMessageHandler handler,
        DeviceDescription device,
        Func<Uri, bool> openBrowser,
        TimeSpan firstRetryPause)
    {
        this.store = store;
        this.log = log;
        this.device = device;
        this.openBrowser = openBrowser;
        // One client serves the backend and the Google sign-in. Disposing it also disposes the
        // handler it was given.
        http = new HttpClient(handler)
        {
            BaseAddress = configuration.BaseAddress,
            Timeout = BackendClient.RequestTimeout,
        };
        client = new BackendClient(http, device, log, firstRetryPause);
        SmoothnessSharing = new SmoothnessSharingClient(client);
        verifier = new SnapshotVerifier(configuration.Snapshots);
        // Without a services id this stays null. Apple sign-in then answers Unexpected and
        // AcceptSignInCallback returns false.
        apple = configuration.AppleServicesId is { } appleService
            ? new AppleSignIn(appleService, configuration.BaseAddress, configuration.Scheme, openBrowser, log)
            : null;
        google = configuration.Google is { } googleDesktopClient
            ? new GoogleSignIn(googleDesktopClient, http, openBrowser, configuration.BrowserReturnText, log)
            : null;
        current = Load();
    }

    /// <summary>Has no lock for the same reason: a stale answer costs a UI nudge, never a wrong decision.</summary>
    public bool IsSignedIn => current is not null;

    /// <summary>Has no lock for the same reason: a stale snapshot stays valid until it expires.</summary>
    public EntitlementSnapshot? CachedSnapshot => current?.Snapshot;

    /// <summary>
    /// Null when the session holds no email, even while signed in; the name may still be null.
    /// </summary>
    public AccountIdentity? Identity => current?.Session is { Email: { } email } session
        ? new AccountIdentity(email, session.Name)
        : null;

    /// <inheritdoc />
    public ISmoothnessSharing SmoothnessSharing { get; }

    // ------------------------------------------------------------ refresh

    /// <summary>
    /// Asks the backend for the current snapshot and keeps it verified.
    ///  A good one replaces the cache; a dead session ends the
    /// account; anything else answers Unavailable and the cache is untouched.
    /// </summary>
    public async Task<EntitlementRefresh> RefreshAsync(EntitlementRequest request, CancellationToken cancellation)
    {
        // Taken once: every later step compares against this reference to tell whether the account
        // changed during the await.
        var state = current;
        if (state is null)
        {
            return new EntitlementRefresh.SignedOut(null);
        }

        string snapshot;
        try
        {
            snapshot = await SnapshotAsync(request, state.Session.SessionToken, cancellation).ConfigureAwait(false);
        }
        catch (BackendCallException invalid) when (invalid.Failure == BackendFailure.SessionInvalid)
        {
            // This call does not pass through SessionGetAsync, so the session is ended here.
            // EndIfCurrent leaves a newer sign-in alone.
            EndIfCurrent(state);
            return new EntitlementRefresh.SignedOut(invalid.DeviceLimit);
        }
        catch (BackendCallException exception)
        {
            return new EntitlementRefresh.Unavailable(exception.Failure == BackendFailure.Unreachable);
        }

        // Checked against the account that asked, so a snapshot issued for another account fails
        // like one with a bad signature.
        var verified = verifier.Verify(snapshot, expectedAccountId: state.Session.AccountId);
        if (verified is null)
        {
            // A snapshot that does not verify is not news about the
            // account; the cached one stands.
            log.Write(LogLevel.Info, AccountLog.Category, $"The {request} answered with a snapshot that does not verify; the cached one stays");
            return new EntitlementRefresh.Unavailable(false);
        }

        lock (gate)
        {
            // Signed out here while the answer was in flight: a snapshot
            // from the old account must not come back under no account.
            if (!ReferenceEquals(current, state))
            {
                // Null means a sign-out won. Any other state means a newer sign-in won and its own
                // snapshot stands, so this answer is dropped as Unavailable.
                return current is null
                    ? new EntitlementRefresh.SignedOut(null)
                    : new EntitlementRefresh.Unavailable(false);
            }
            // Token and account id carry over; only the raw snapshot is swapped and persisted with
            // them.
            Keep(state.Session with { Snapshot = snapshot }, verified);
        }
        return new EntitlementRefresh.Refreshed(verified);
    }

    // ----------------------------------------------------------- checkout

    /// <summary>
    /// Asks the backend for a checkout link and hands it to the default
    /// browser, which is how the purchase gets done. Resolving the link is a
    /// session call. An answer that already licences the account takes no
    /// purchase, and what it carried stands as the cached snapshot.
    /// </summary>
    public async Task<CheckoutOutcome> OpenCheckoutAsync(CheckoutProduct product, CancellationToken cancellation)
    {
        var state = current;
        if (state is null)
        {
            return new CheckoutOutcome.SignedOut(null);
        }

        CheckoutLinkAnswer link;
        try
        {
            var route = product == CheckoutProduct.WindowsPro
                ? "v1/checkout-link?product=windows-pro-upgrade"
                : "v1/checkout-link?product=choice";
            link = await SessionGetAsync(state, route, AccountJsonContext.Default.CheckoutLinkAnswer, cancellation).ConfigureAwait(false);
        }
        catch (BackendCallException invalid) when (invalid.Failure == BackendFailure.SessionInvalid)
        {
            // SessionGetAsync has already ended the session if it was still current.
            return new CheckoutOutcome.SignedOut(invalid.DeviceLimit);
        }
        catch (BackendCallException exception)
        {
            return new CheckoutOutcome.Unavailable(exception.Failure == BackendFailure.Unreachable);
        }

        // Verified before the link is used: an answer whose snapshot fails is reported Unavailable
        // and no browser opens.
        var verified = verifier.Verify(link.Snapshot, expectedAccountId: state.Session.AccountId);
        if (verified is null)
        {
            log.Write(LogLevel.Info, AccountLog.Category, "GET /v1/checkout-link answered with a snapshot that does not verify");
            return new CheckoutOutcome.Unavailable(false);
        }

        if (link.AlreadyLicensed)
        {
            // Stored only while the session that asked is still current; the outcome reports the
            // verified snapshot either way.
            lock (gate)
            {
                if (ReferenceEquals(current, state))
                {
                    Keep(state.Session with { Snapshot = link.Snapshot }, verified);
                }
            }
            return new CheckoutOutcome.AlreadyLicensed(verified);
        }

        return OpenInBrowser(link.Url) ? new CheckoutOutcome.Opened() : new CheckoutOutcome.Unavailable(false);
    }

    public async Task<ManageOutcome> OpenManagePageAsync(CancellationToken cancellation)
    {
        var state = current;
        if (state is null)
        {
            return new ManageOutcome.SignedOut(null);
        }

        ManageLinkAnswer manage;
        try
        {
            manage = await SessionGetAsync(state, "v1/manage-link", AccountJsonContext.Default.ManageLinkAnswer, cancellation).ConfigureAwait(false);
        }
        catch (BackendCallException invalid) when (invalid.Failure == BackendFailure.SessionInvalid)
        {
            return new ManageOutcome.SignedOut(invalid.DeviceLimit);
        }
        catch (BackendCallException exception)
        {
            return new ManageOutcome.Unavailable(exception.Failure == BackendFailure.Unreachable);
        }

        return OpenInBrowser(manage.Url) ? new ManageOutcome.Opened() : new ManageOutcome.Unavailable(false);
    }

    /// <summary>
    /// Forgets this PC's session. The backend is told best-effort, and the
    /// cached snapshot goes before the request does.
    /// </summary>
    public void SignOut()
    {
        SignedInState? ending;
        lock (gate)
        {
            ending = current;
            // Erased under the lock before the backend hears of it, so readers see signed out at
            // once even if the request fails or never finishes.
            Erase();
        }
        if (ending is not null)
        {
            // Not awaited, so SignOut returns at once. The call runs on CancellationToken.None, so
            // nothing cancels it, and a BackendCallException is logged inside.
            _ = EndSessionAsync(ending.Session.SessionToken);
        }
    }

    public bool AcceptSignInCallback(Uri link) => apple?.Accept(link) ?? false;

    // ----------------------------------------------------------- internal

    public void Dispose()
    {
        http.Dispose();
        verifier.Dispose();
    }

    private bool OpenInBrowser(string? url)
    {
        // Only an absolute https URL opens. Null, relative or http links give false, and the
        // caller answers Unavailable.
        if (url is null || !Uri.TryCreate(url, UriKind.Absolute, out var destination) || destination.Scheme != Uri.UriSchemeHttps)
        {
            return false;
        }
        return openBrowser(destination);
    }

    /// <summary>
    /// A 401 while <paramref name="state"/> is still current means the session
    /// is gone: this PC is signed out, whatever snapshot was on screen. One
    /// under a session already replaced by a newer sign-in changed nothing.
    /// </summary>
    private void EndIfCurrent(SignedInState state)
    {
        lock (gate)
        {
            if (ReferenceEquals(current, state))
            {
                Erase();
            }
        }
    }

    private async Task<T> SessionGetAsync<T>(
        SignedInState state,
        string route,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<T> type,
        CancellationToken cancellation)
    {
        try
        {
            // GETs are marked resendable. A 401 ends the session here before the exception reaches
            // the caller.
            return await client.SessionCallAsync<T>(HttpMethod.Get, route, state.Session.SessionToken, resendable: true, type, cancellation).ConfigureAwait(false);
        }
        catch (BackendCallException exception) when (exception.Failure == BackendFailure.SessionInvalid)
        {
            EndIfCurrent(state);
            throw;
        }
    }

    /// <summary>
    /// A forced request the backend refuses as too soon becomes a plain
    /// fetch.
    /// </summary>
    private async Task<string> SnapshotAsync(
        EntitlementRequest request,
        string session,
        CancellationToken cancellation)
    {
        // A forced request goes out as a POST not marked resendable; a plain fetch is a GET marked
        // resendable.
        var forced = request == EntitlementRequest.Forced;
        try
        {
            var answer = await client.SessionCallAsync(
                forced ? HttpMethod.Post : HttpMethod.Get,
                forced ? "v1/entitlement/refresh" : "v1/entitlement",
                session,
                resendable: !forced,
                AccountJsonContext.Default.EntitlementAnswer,
                cancellation).ConfigureAwait(false);
            return answer.Snapshot;
        }
        catch (BackendCallException exception)
            when (forced && exception.Failure == BackendFailure.TooManyAttempts)
        {
            log.Write(LogLevel.Error, AccountLog.Category, "A forced refresh was refused as too soon; fetching instead");
            // The fetch passes a non-forced request, so the filter cannot match again and this
            // recurses at most once.
            return await SnapshotAsync(EntitlementRequest.Fetch, session, cancellation).ConfigureAwait(false);
        }
    }

    private async Task EndSessionAsync(string sessionToken)
    {
        try
        {
            // The token sent here is already erased locally, so a failure only leaves the backend
            // to lapse it.
            await client.SessionCallAsync<ServerTimeAnswer>(
                HttpMethod.Post,
                "v1/auth/sign-out",
                sessionToken,
                resendable: true,
                AccountJsonContext.Default.ServerTimeAnswer,
                CancellationToken.None).ConfigureAwait(false);
        }
        catch (BackendCallException)
        {
            log.Write(LogLevel.Error, AccountLog.Category, "The session could not be ended on the backend; it lapses there after its idle lifetime");
        }
    }

    private void Keep(StoredSession session, EntitlementSnapshot snapshot)
    {
        // Memory is set first, so a failed write still leaves the app signed in for this run while
        // the stored record lags.
        current = new SignedInState(session, snapshot);
        if (!store.Write(RecordName, JsonSerializer.SerializeToUtf8Bytes(session, AccountJsonContext.Default.StoredSession)))
        {
            // In memory still: the session lasts until the app quits.
            log.Write(LogLevel.Warning, AccountLog.Category, "The session could not be saved; it lasts until the app quits");
        }
    }

    private void Erase()
    {
        // Cleared before the delete, so a failed delete cannot leave this run signed in.
        current = null;
        store.Delete(RecordName);
    }

    private SignedInState? Load()
    {
        var read = store.Read(RecordName);
        // Only logged here. The status is not Found, so the check below returns null and the
        // record stays until a sign-in overwrites it.
        if (read.Status == SecureReadStatus.Unreadable)
        {
            // Another Windows identity, or a reinstall keeping the file: this
            // PC reads as signed out and a sign-in overwrites it.
            log.Write(LogLevel.Warning, AccountLog.Category, "The stored session cannot be decrypted; this PC reads as signed out");
        }
        if (read.Status != SecureReadStatus.Found || read.Value is not { } bytes)
        {
            return null;
        }

        StoredSession? stored;
        try
        {
            stored = JsonSerializer.Deserialize(bytes, AccountJsonContext.Default.StoredSession);
        }
        catch (JsonException)
        {
            // Malformed JSON and a literal null take the same path, and the record is deleted so
            // the next start does not parse it again.
            stored = null;
        }
        if (stored is null)
        {
            log.Write(LogLevel.Info, AccountLog.Category, "The stored session is unreadable and was erased");
            store.Delete(RecordName);
            return null;
        }

        // Kept even when the snapshot does not verify: the session stays,
        // and the next refresh repairs whichever way it went.
        var snapshot = verifier.Verify(stored.Snapshot, expectedAccountId: stored.AccountId);
        if (snapshot is null)
        {
            log.Write(LogLevel.Warning, AccountLog.Category, "The stored snapshot does not verify with the embedded keys");
        }
        // A null snapshot still counts as signed in: IsSignedIn is true while CachedSnapshot is
        // null.
        return new SignedInState(stored, snapshot);
    }

    // ----------------------------------------------------------- sign-in

    public async Task<CodeRequestOutcome> RequestCodeAsync(string email, CancellationToken cancellation)
    {
        try
        {
            var answer = await client.PostAsync(
                "v1/auth/email/code",
                new EmailCodeRequest(email.Trim()),
                AccountJsonContext.Default.EmailCodeRequest,
                AccountJsonContext.Default.CodeRequestedAnswer,
                resendable: false,
                cancellation).ConfigureAwait(false);
            // A negative wait from the backend clamps to zero; 90 becomes a 90-second pause before
            // the next request.
            return new CodeRequestOutcome(null, TimeSpan.FromSeconds(Math.Max(0, answer.ResendAfterSeconds)));
        }
        catch (BackendCallException exception)
        {
            // A refusal carries no wait.
            return new CodeRequestOutcome(exception.Refusal(provider: false), TimeSpan.Zero);
        }
    }

    public Task<SignInOutcome> VerifyCodeAsync(string email, string code, CancellationToken cancellation) =>
        SignInAsync(
            "v1/auth/email/verify",
            new EmailVerifyRequest(email.Trim(), code, device),
            AccountJsonContext.Default.EmailVerifyRequest,
            provider: false,
            cancellation);

    /// <summary>
    /// The browser round trip, identical whichever provider runs it.
    /// </summary>
    public async Task<SignInOutcome> SignInWithProviderAsync(
        SignInMethod provider,
        Action browserAnswered,
        CancellationToken cancellation)
    {
        try
        {
            switch (provider)
            {
                case SignInMethod.Apple when apple is not null:
                {
                    var granted = await apple.AuthorizeAsync(cancellation).ConfigureAwait(false);
                    // Called once the browser step returns and before the backend call. The Google
                    // helper takes the callback and fires it itself.
                    browserAnswered();
                    return await SignInAsync(
                        "v1/auth/apple",
                        new AppleSignInRequest(granted.IdToken, granted.RawNonce, granted.Name, device),
                        AccountJsonContext.Default.AppleSignInRequest,
                        provider: true,
                        cancellation).ConfigureAwait(false);
                }
                case SignInMethod.Google when google is not null:
                {
                    var granted = await google.AuthorizeAsync(browserAnswered, cancellation).ConfigureAwait(false);
                    return await SignInAsync(
                        "v1/auth/google",
                        new GoogleSignInRequest(granted.IdToken, granted.RawNonce, device),
                        AccountJsonContext.Default.GoogleSignInRequest,
                        provider: true,
                        cancellation).ConfigureAwait(false);
                }
                // Reached only when the matching helper is null, because the guarded cases above
                // did not match.
                case SignInMethod.Apple or SignInMethod.Google:
                    // The client identifier is configuration, embedded into a
                    // released build.
                    log.Write(LogLevel.Info, AccountLog.Category, $"Sign in with {provider} has no client identifier in this build's configuration");
                    return new SignInOutcome.Failed(new SignInRefusal(SignInFailure.ProviderFailed));
                default:
                    // Thrown, not returned: the catch below takes only ProviderRefusedException,
                    // so this reaches the caller.
                    throw new ArgumentOutOfRangeException(nameof(provider), provider, "The email code has its own calls");
            }
        }
        catch (ProviderRefusedException refused)
        {
            return new SignInOutcome.Failed(new SignInRefusal(refused.Failure));
        }
    }

    private async Task<SignInOutcome> SignInAsync<TBody>(
        string route,
        TBody body,
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<TBody> bodyType,
        bool provider,
        CancellationToken cancellation)
    {
        SignInAnswer answer;
        try
        {
            // Sign-in posts are not marked resendable.
            answer = await client.PostAsync(
                route,
                body,
                bodyType,
                AccountJsonContext.Default.SignInAnswer,
                resendable: false,
                cancellation).ConfigureAwait(false);
        }
        catch (BackendCallException exception)
        {
            return new SignInOutcome.Failed(exception.Refusal(provider));
        }

        // A token the client cannot verify must not be handed to the
        // interface as a signed-in account, or the menu would show a
        // licence nothing here covers.
        var verified = verifier.Verify(answer.Snapshot, expectedAccountId: answer.AccountId);
        if (verified is null)
        {
            log.Write(LogLevel.Info, AccountLog.Category, $"POST /{route} answered with a snapshot that does not verify");
            return new SignInOutcome.Failed(new SignInRefusal(SignInFailure.ProviderFailed));
        }

        // A name that trims to empty is stored as null, so "  " and a missing name read the same.
        var name = answer.Name?.Trim();
        // This replaces whatever state is current without comparing. Any refresh or checkout still
        // in flight under the old state then finds it changed and keeps nothing.
        lock (gate)
        {
            Keep(new StoredSession(
                answer.SessionToken,
                answer.AccountId,
                answer.Snapshot,
                answer.Email,
                name is { Length: > 0 } ? name : null), verified);
        }
        return new SignInOutcome.SignedIn(verified, answer.IsNewAccount);
    }

    /// <summary>
    /// Compared with ReferenceEquals, never with the record's value equality. A later sign-in with
    /// equal fields must still count as a different state, so an answer begun under the old one
    /// cannot overwrite it.
    /// </summary>
    private sealed record SignedInState(StoredSession Session, EntitlementSnapshot? Snapshot);
}

/// <summary>Every category this account speaks under, in one place.</summary>
internal static class AccountLog
{
    public const string Category = "account";
}
