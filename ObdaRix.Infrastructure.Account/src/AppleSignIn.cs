using System.Collections.Specialized;
using System.Text.Json;
using System.Threading;
using System.Web;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>Apple's half of the sign-in: Apple's own page, opened in the browser, answering on a web callback the backend receives.</summary>
/// <remarks>
///   The ASWebAuthenticationSession route is barred to a signed build (the URL-scheme facade needs an entitlement a signed build cannot
///   grant), so the page is sent to sign in where everyone else is looked after: here. Apple then POSTs back to the directory
///   and the directory hands the answer — token and name — to the private scheme. That scheme is nothing a person can open and that no
///   other program may claim, and the key agreement is the defence the address-bar route leaves it.
/// </remarks>
sealed class AppleSignIn(string servicesId, Uri baseAddress, string scheme, Func<Uri, bool> openBrowser, ILog log) {
    public static readonly Uri AuthorizeAddress = new("https://appleid.apple.com/auth/authorize");

    /// <summary>The ceremony in flight: the state it arrived with, and where the directory's answer must land.</summary>
    readonly Lock gate = new();
    (string State, TaskCompletionSource<NameValueCollection> Callback)? pending;

    public async Task<ProviderAuthorization> AuthorizeAsync(CancellationToken cancellation) {
        var rawNonce = SignInSecrets.Random();
        var state = SignInSecrets.Random();
        var callback = new TaskCompletionSource<NameValueCollection>(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (gate) {
            // The earlier ceremony's waiter is cancelled, so its AuthorizeAsync ends as Cancelled,
            // and only the newest state can be matched from now on.
            pending?.Callback.TrySetCanceled();         //a second sign-in passes the first by
            pending = (state, callback);
        }
        try {
            var address = new Uri($"{AuthorizeAddress}?{QueryString.Of(
                ("client_id", servicesId),
                ("redirect_uri", new Uri(baseAddress, "v1/auth/apple/web-callback").AbsoluteUri),
                ("response_type", "code id_token"),                 //the two halves: non-empty is what the contract asks of the form
                ("response_mode", "form_post"),                     //the callback is a POST, so the answer cannot be a query
                ("scope", "name email"),
                ("state", state),
                ("nonce", SignInSecrets.NonceDigest(rawNonce)))}");
            // If the browser fails to open, the finally block still clears the pending entry.
            if (!openBrowser(address)) throw new ProviderRefusedException(SignInFailure.ProviderFailed);
            var answer = await WaitAsync(callback.Task, cancellation).ConfigureAwait(false);
            var token = answer["id_token"];
            if (token is { Length: > 0 })
                return new(token, rawNonce, NameOf(answer["user"]));
            var error = answer["error"];
            log.Write(LogLevel.Error, "account", $"Apple's web callback returned {error ?? "neither a token nor an error"}");
            //user_cancelled_authorize is the same decline through Apple's own page: cancelled
            throw new ProviderRefusedException(error switch {
                "user_cancelled_authorize" => SignInFailure.ProviderCancelled,
                "temporarily_unavailable" => SignInFailure.ServiceUnavailable,
                "too_many_requests" => SignInFailure.TooManyAttempts,
                _ => SignInFailure.ProviderFailed,
            });
        } finally {
            // The pending entry is cleared only if it still belongs to this call, so a newer
            // sign-in that replaced it is left alone.
            lock (gate)
                if (pending?.Callback == callback) pending = null;
        }
    }

    /// <summary>Hands the link the directory shared with this machine — or declines it.</summary>
    public bool Accept(Uri link) {
        // Any link on the private scheme other than auth/apple is returned as not handled, so the
        // caller can route it elsewhere.
        if (!link.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase)
            || !link.Host.Equals("auth", StringComparison.OrdinalIgnoreCase)
            || link.AbsolutePath != "/apple") return false;
        var query = HttpUtility.ParseQueryString(link.Query);
        lock (gate) {
            // The state is the handoff's own defence: the scheme is acted on nowhere else, and only a ceremony begun here may finish.
            if (pending is { } ceremony && query["state"] == ceremony.State) ceremony.Callback.TrySetResult(query);
        }
        // True means the link was recognised, even when its state matched nothing and it was
        // ignored.
        return true;
    }

    /// <summary>Waits as long as the account goes uncollected — and no longer, so that a ceremony abandoned is never waited on "at least as long as it takes".</summary>
    static async Task<NameValueCollection> WaitAsync(Task<NameValueCollection> callback, CancellationToken cancellation) {
        try {
            // A timeout, or a cancellation from a newer sign-in, is reported as the user
            // cancelling; only the caller's own cancellation is passed on unchanged.
            return await callback.WaitAsync(ProviderRefusedException.BrowserWait, cancellation).ConfigureAwait(false);
        } catch (Exception failure) when (failure is TimeoutException
            || failure is TaskCanceledException && !cancellation.IsCancellationRequested) {
            throw new ProviderRefusedException(SignInFailure.ProviderCancelled);
        }
    }

    /// <summary>"given family" when Apple names its form: the most the account ever has to say was typed, and only the first time.</summary>
    static string? NameOf(string? user) {
        if (user is null) return null;
        try {
            var name = JsonSerializer.Deserialize<AppleUser>(user, AccountJsonContext.Default.AppleUser)?.Name;
            // Blank parts are skipped, so "given family" never gets a stray leading or trailing
            // space when one part is missing.
            var combined = string.Join(' ', new[] { name?.FirstName, name?.LastName }.Where(part => !string.IsNullOrWhiteSpace(part))).Trim();
            return combined.Length == 0 ? null : combined;
        } catch (JsonException) {
            return null;
        }
    }
}
