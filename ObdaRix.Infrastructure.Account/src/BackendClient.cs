using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Speaks the backend contract of backend.md: one JSON document each
/// way, every failure an error code with a matching HTTP status, the
/// session as a bearer token and the hardware hashes as plain headers.
///
/// It returns what the backend answered, turns a refused call into
/// <see cref="BackendCallException"/>, and waits a few moments before
/// asking again when the server could not be reached or answered that it
/// was busy and the call can do no harm if it is repeated.
/// </summary>
internal sealed class BackendClient
{
    /// <summary>
    /// Thirty seconds is also the limit GotNoAnswer relies on: a timeout surfaces as
    /// TaskCanceledException without the caller's token being cancelled.
    /// </summary>
    public static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(30);

    private static readonly TimeSpan LongestRetryPause = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Counts the first try, so at most two pauses happen.
    /// </summary>
    private const int Attempts = 3;

    private const string LogCategory = "account";

    private readonly HttpClient http;
    private readonly DeviceDescription device;
    private readonly ILog log;
    /// <summary>
    /// Doubled per retry: with one second, the pauses are 1 s then 2 s.
    /// </summary>
    private readonly TimeSpan firstRetryPause;

    public BackendClient(HttpClient http, DeviceDescription device, ILog log, TimeSpan firstRetryPause)
    {
        this.http = http;
        this.device = device;
        this.log = log;
        this.firstRetryPause = firstRetryPause;
    }

    public Task<TAnswer> PostAsync<TBody, TAnswer>(
        string route,
        TBody body,
        JsonTypeInfo<TBody> bodyType,
        JsonTypeInfo<TAnswer> answerType,
        bool resendable,
        CancellationToken cancellation) =>
        ExchangeAsync(
            route,
            resendable,
            answerType,
            () => new HttpRequestMessage(HttpMethod.Post, route)
            {
                Content = JsonContent.Create(body, bodyType),
            },
            cancellation);

    public Task<TAnswer> SessionCallAsync<TAnswer>(
        HttpMethod method,
        string route,
        string sessionToken,
        bool resendable,
        JsonTypeInfo<TAnswer> answerType,
        CancellationToken cancellation) =>
        ExchangeAsync(
            route,
            resendable,
            answerType,
            () =>
            {
                // Built inside the factory so each attempt gets a fresh message with the token and
                // hashes attached again.
                var request = new HttpRequestMessage(method, route);
                request.Headers.Authorization = new AuthenticationHeaderValue(
                    scheme: "Bearer",
                    parameter: sessionToken);
                // A hash the device could not produce is left out rather than sent empty.
                if (device.HardwareHash is { } hardwareHash)
                {
                    request.Headers.Add("X-Hardware-Hash", hardwareHash);
                }

                if (device.BoardHash is { } boardHash)
                {
                    request.Headers.Add("X-Board-Hash", boardHash);
                }

                return request;
            },
            cancellation);

    /// <summary>
    /// One exchange. The request is built again for each attempt, since a
    /// request message can be sent only once.
    /// </summary>
    private async Task<TAnswer> ExchangeAsync<TAnswer>(
        string route,
        bool repeatable,
        JsonTypeInfo<TAnswer> answerType,
        Func<HttpRequestMessage> makeRequest,
        CancellationToken cancellation)
    {
        var attempt = 1;
        while (true)
        {
            // Disposed at the end of each loop pass, including before the pause.
            using var request = makeRequest();
            try
            {
                return await SendOnceAsync(request, answerType, cancellation).ConfigureAwait(false);
            }
            catch (BackendCallException called) when (repeatable && RetryPause(attempt, called.Failure) is { } pause)
            {
                // Only Unreachable and ServiceUnavailable reach here; every other failure, and the
                // last attempt, leave through the filter and propagate unchanged.
                log.Write(LogLevel.Warning, LogCategory, $"{called.Failure}; trying again in {pause.TotalSeconds} seconds");
                // Cancellation during the pause throws out of the loop as a cancellation, not as a
                // backend failure.
                await Task.Delay(pause, cancellation).ConfigureAwait(false);
                attempt++;
            }
        }
    }

    /// <summary>
    /// How long to wait before the failed call is made again, or nothing
    /// when it must not be made again: the failure says another try is no
    /// use, or the tries are spent. The wait doubles each time and is kept
    /// short, since a call that is waited on has its window open.
    /// </summary>
    private TimeSpan? RetryPause(int attempt, BackendFailure failure)
    {
        // Attempt counts from 1, so attempt 3 of 3 returns null and the exception propagates.
        if (attempt >= Attempts
            || failure is not (BackendFailure.Unreachable or BackendFailure.ServiceUnavailable))
        {
            return null;
        }

        // A first pause of 1 s gives 1 s on attempt 1 and 2 s on attempt 2; 6 s would give 6 s,
        // then 12 s, which exceeds the ceiling and stops retrying instead of being clamped.
        var pause = firstRetryPause * (1 << (attempt - 1));
        return pause <= LongestRetryPause ? pause : null;
    }

    /// <summary>One try. Any success status is an answer.</summary>
    private async Task<TAnswer> SendOnceAsync<TAnswer>(
        HttpRequestMessage request,
        JsonTypeInfo<TAnswer> answerType,
        CancellationToken cancellation)
    {
        // Computed before sending so the log line names the call even when no response exists.
        var which = $"{request.Method} /{request.RequestUri}";
        HttpResponseMessage response;
        try
        {
            response = await http.SendAsync(request, cancellation).ConfigureAwait(false);
        }
        catch (Exception error) when (GotNoAnswer(error, cancellation))
        {
            // Only the exception type is logged, keeping the message text out of the log.
            log.Write(LogLevel.Info, LogCategory, $"{which} got no answer ({error.GetType().Name})");
            throw new BackendCallException(BackendFailure.Unreachable);
        }

        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var status = (int)response.StatusCode;
                // An error body that is missing or not JSON reads as null, and classification then
                // falls back to the HTTP status alone.
                var error = await ReadAsync(response, AccountJsonContext.Default.ErrorAnswer, cancellation)
                    .ConfigureAwait(false);
                var code = error?.Error;
                var classified = BackendCallException.Classify(status, code);
                // A malformed request points at this client, so it logs as a fault; a busy server
                // is a caution; expected refusals like a wrong code are only info.
                var level = classified switch
                {
                    BackendFailure.InvalidRequest => LogLevel.Error,
                    BackendFailure.ServiceUnavailable => LogLevel.Warning,
                    _ => LogLevel.Info,
                };
                log.Write(level, LogCategory, $"{which} answered {status} {code ?? "without an error code"}");
                throw new BackendCallException(classified, error);
            }

            // A success status with an unreadable or literal null body is treated as a contract
            // breach, never returned as null.
            var body = await ReadAsync(response, answerType, cancellation).ConfigureAwait(false);
            if (body is null)
            {
                log.Write(LogLevel.Error, LogCategory, $"{which} answered with a body outside the contract");
                throw new BackendCallException(BackendFailure.UnreadableAnswer);
            }

            return body;
        }
    }

    /// <summary>
    /// The transport said nothing came back: no connection, or the
    /// thirty seconds passed before the status line did. Our own
    /// cancellation is the exception — that is the caller going away.
    /// </summary>
    public static bool GotNoAnswer(Exception error, CancellationToken cancellation) =>
        error is HttpRequestException
        || (error is TaskCanceledException && !cancellation.IsCancellationRequested);

    /// <summary>
    /// Reads a body against its own type, skipping the reflective
    /// machinery. A body outside the contract cannot be read at all and
    /// comes back as nothing: a body that is not JSON, of another shape,
    /// or of a type that cannot take it.
    /// </summary>
    public static async Task<T?> ReadAsync<T>(
        HttpResponseMessage response,
        JsonTypeInfo<T> type,
        CancellationToken cancellation)
    {
        try
        {
            // HttpRequestException is caught here because reading the body can fail after the
            // status line arrived.
            return await response.Content.ReadFromJsonAsync(type, cancellation).ConfigureAwait(false);
        }
        catch (Exception error) when (
            error is JsonException or NotSupportedException or HttpRequestException)
        {
            return default;
        }
    }
}
