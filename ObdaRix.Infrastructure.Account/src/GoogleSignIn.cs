using System.Collections.Specialized;
using System.Text.Json;
using System.Web;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>Google's half of the sign-in: the system browser, PKCE, and a redirect caught on a loopback address this machine opens and reads.</summary>
/// <remarks>The exchange at Google's token endpoint is the flow's own half, under the same client rules as its authorization request.</remarks>
sealed class GoogleSignIn(GoogleDesktopClient client, HttpClient http, Func<Uri, bool> openBrowser, string pageText, ILog log) {
    public static readonly Uri AuthorizeAddress = new("https://accounts.google.com/o/oauth2/v2/auth");
    public static readonly Uri TokenAddress = new("https://oauth2.googleapis.com/token");

    public async Task<ProviderAuthorization> AuthorizeAsync(Action browserAnswered, CancellationToken cancellation) {
        var rawNonce = SignInSecrets.Random();
        var state = SignInSecrets.Random();
        var verifier = SignInSecrets.Random();
        // The listener is bound before the authorize URL is built, because that URL's redirect_uri
        // must carry the port the system assigned.
        using var redirect = new LoopbackRedirect();
        /// Surfacing the redirect is done with it: whatever happens to the request from here is the surface's business, not a second refusal the pane must also decide.
        var address = new Uri($"{AuthorizeAddress}?{QueryString.Of(
            ("client_id", client.Id),
            ("redirect_uri", redirect.Address.AbsoluteUri),
            ("response_type", "code"),
            ("scope", "openid email profile"),
            ("code_challenge", SignInSecrets.CodeChallenge(verifier)),
            ("code_challenge_method", "S256"),                  //PKCE
            ("state", state),
            ("nonce", SignInSecrets.NonceDigest(rawNonce)),
            ("prompt", "select_account"))}");
        // Returning here disposes the listener through the using declaration.
        if (!openBrowser(address)) throw new ProviderRefusedException(SignInFailure.ProviderFailed);
        using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        // The wait is capped at BrowserWait. When that cap fires but the caller's token was not
        // cancelled, the cancellation is reported as SignInFailure.ProviderCancelled.
        wait.CancelAfter(ProviderRefusedException.BrowserWait);
        NameValueCollection callback;
        try {
            callback = await redirect.WaitForCallbackAsync(state, pageText, wait.Token).ConfigureAwait(false);
        } catch (OperationCanceledException) when (!cancellation.IsCancellationRequested) {
            throw new ProviderRefusedException(SignInFailure.ProviderCancelled);
        }
        var code = callback["code"];
        if (code is not { Length: > 0 }) {
            log.Write(LogLevel.Error, "account", $"Google returned without a code: {callback["error"] ?? "no error code"}");
            // access_denied is the user declining on Google's page; every other error, or no error
            // at all, counts as a rejection.
            throw new ProviderRefusedException(callback["error"] == "access_denied" ? SignInFailure.ProviderCancelled : SignInFailure.ProviderFailed);
        }
        // This fires before the token exchange, once the browser has handed back a code; a
        // redemption failure after it is still thrown.
        browserAnswered();
        // The exchange uses the caller's own token and not the BrowserWait-limited one, so the
        // browser cap cannot cut off the request to Google.
        return new(await RedeemAsync(code, redirect.Address, verifier, cancellation).ConfigureAwait(false), rawNonce, null);
    }

    async Task<string> RedeemAsync(string code, Uri redirectAddress, string verifier, CancellationToken cancellation) {
        var form = new List<KeyValuePair<string, string>> {
            new("code", code), new("client_id", client.Id), new("redirect_uri", redirectAddress.AbsoluteUri),
            new("grant_type", "authorization_code"), new("code_verifier", verifier),
        };
        // The client secret is sent only when one is configured.
        if (client.Secret is { } secret) form.Add(new("client_secret", secret));
        HttpResponseMessage response;
        try {
            response = await http.PostAsync(TokenAddress, new FormUrlEncodedContent(form), cancellation).ConfigureAwait(false);
        } catch (Exception failure) when (BackendClient.GotNoAnswer(failure, cancellation)) {
            log.Write(LogLevel.Error, "account", $"Google's token endpoint gave no answer ({failure.GetType().Name})");
            throw new ProviderRefusedException(SignInFailure.Offline);
        }
        using (response) {
            var status = (int)response.StatusCode;
            // Server errors map to Unavailable. Any other non-success status, or a success body
            // without an ID token, maps to Rejected.
            if (status >= 500) {
                log.Write(LogLevel.Warning, "account", $"Google's token endpoint answered {status}");
                throw new ProviderRefusedException(SignInFailure.ServiceUnavailable);
            }
            if (!response.IsSuccessStatusCode || await BackendClient.ReadAsync<GoogleTokenAnswer>(response, AccountJsonContext.Default.GoogleTokenAnswer, cancellation).ConfigureAwait(false) is not { IdToken: { Length: > 0 } token }) {
                log.Write(LogLevel.Warning, "account", $"Google's token endpoint answered {status} without an ID token");
                throw new ProviderRefusedException(SignInFailure.ProviderFailed);
            }
            return token;
        }
    }
}

/// <summary>The local redirect a loopback client receives its code on: 127.0.0.1 on a port the system chooses.</summary>
sealed class LoopbackRedirect : IDisposable {
    const int LongestRequestHead = 8 * 1024;
    static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(5);
    static readonly byte[] NotFound = "HTTP/1.1 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"u8.ToArray();

    /// <summary>
    /// Port 0 lets the system pick a free port, and binding to loopback keeps the listener
    /// reachable only from this machine.
    /// </summary>
    readonly System.Net.Sockets.TcpListener listener = new(System.Net.IPAddress.Loopback, 0);

    public LoopbackRedirect() {
        listener.Start();
        Address = new Uri($"http://127.0.0.1:{((System.Net.IPEndPoint)listener.LocalEndpoint).Port}/");
    }

    public Uri Address { get; }

    /// <summary>The answer the brief page was served for: a browser's own strays — a favicon, a probe — are never the attempt's.</summary>
    public async Task<NameValueCollection> WaitForCallbackAsync(string state, string pageText, CancellationToken cancellation) {
        while (true) {
            using var client = await listener.AcceptTcpClientAsync(cancellation).ConfigureAwait(false);
            var answered = AnswerAsync(client, state, pageText, cancellation);
            // A failed or timed-out connection is swallowed here so that one bad request does not
            // end the wait; only outer cancellation stops the loop.
            await ((Task)answered).ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);
            cancellation.ThrowIfCancellationRequested();
            // A connection whose state does not match has already been answered with a 404, and
            // the loop goes back to accepting.
            if (answered.IsCompletedSuccessfully && answered.Result is { } query) return query;
        }
    }

    public void Dispose() => listener.Dispose();

    static async Task<NameValueCollection?> AnswerAsync(System.Net.Sockets.TcpClient client, string state, string pageText, CancellationToken cancellation) {
        using var request = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        // The 5-second limit applies to both reading the request and writing the reply.
        request.CancelAfter(RequestTimeout);            //a connection that sends nothing must not hold the sign-in to the minutes' outer cut
        var stream = client.GetStream();
        await using var _ = stream.ConfigureAwait(false);
        var query = await ReadQueryAsync(stream, request.Token).ConfigureAwait(false);
        // A request without a query has a null state and never matches, even though the expected
        // state is never null.
        var matches = query?["state"] == state;
        await stream.WriteAsync(matches ? Page(pageText) : NotFound, request.Token).ConfigureAwait(false);
        return matches ? query : null;
    }

    /// <summary>A brief answer for the browser tab's character: the contents are inside the backend, whose surface names what they are.</summary>
    static byte[] Page(string text) {
        // The text is HTML-encoded in both the title and the body, so any markup in pageText is
        // shown literally.
        var body = System.Text.Encoding.UTF8.GetBytes($"<!doctype html><html><head><meta charset=\"utf-8\"><meta name=\"color-scheme\" content=\"light dark\"><title>{System.Net.WebUtility.HtmlEncode(text)}</title></head><body style=\"font-family:system-ui,sans-serif;margin:3em\"><p>{System.Net.WebUtility.HtmlEncode(text)}</p></body></html>");
        // Content-Length counts the UTF-8 bytes of the body, not its characters.
        var head = System.Text.Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: text/html; charset=utf-8\r\nContent-Length: {body.Length}\r\n" + "Cache-Control: no-store\r\nConnection: close\r\n\r\n");
        return [.. head, .. body];
    }

    static async Task<NameValueCollection?> ReadQueryAsync(Stream stream, CancellationToken cancellation) {
        var buffer = new byte[LongestRequestHead];
        var length = 0;
        while (length < buffer.Length) {
            var read = await stream.ReadAsync(buffer.AsMemory(length), cancellation).ConfigureAwait(false);
            if (read == 0) return null;
            length += read;
            var head = System.Text.Encoding.ASCII.GetString(buffer, 0, length);
            // The head is decoded again after every read until the blank line arrives; 8 KiB
            // without one gives null.
            if (!head.Contains("\r\n\r\n", StringComparison.Ordinal)) continue;       //still arriving across segments
            var parts = head[..head.IndexOf("\r\n", StringComparison.Ordinal)].Split(' ');
            // Only a three-part GET request line with a "?" in its target yields a query; any
            // other request gets null and therefore a 404.
            return parts is [ "GET", { } target, _ ] && target.IndexOf('?') is >= 0 and var at
                ? HttpUtility.ParseQueryString(target[(at + 1)..])
                : null;
        }
        return null;
    }
}
