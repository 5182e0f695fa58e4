using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Analytics;

/// <summary>
/// Sends the app's analytics events to the backend's relay, mapped by <see cref="EventMapping"/> and
/// gathered into one batch a minute. A batch that cannot be sent is dropped: analytics never waits on
/// the network or retries at the cost of anything else.
/// </summary>
public sealed class BackendAnalyticsRecorder : IAnalyticsRecorder, IDisposable
{
    public const string Route = "v1/analytics/events";

    private static readonly TimeSpan SendEvery = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan LastSendLimit = TimeSpan.FromSeconds(3);

    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient http;
    private readonly string installation;
    private readonly string appVersion;
    private readonly ILog log;
    private readonly Timer timer;
    private readonly Lock gate = new();
    private List<RelayedEvent> pending = [];

    /// <param name="baseAddress">The backend's address, from the account configuration.</param>
    public BackendAnalyticsRecorder(Uri baseAddress, Guid installation, string appVersion, ILog log)
    {
        http = new HttpClient { BaseAddress = baseAddress, Timeout = TimeSpan.FromSeconds(30) };
        this.installation = installation.ToString("N");
        this.appVersion = appVersion;
        this.log = log;
        timer = new Timer(_ => _ = FlushAsync(), null, SendEvery, SendEvery);
    }

    public void Record(AnalyticsEvent analyticsEvent)
    {
        RelayedEvent relayed;
        try
        {
            relayed = EventMapping.Map(analyticsEvent);
        }
        catch (ArgumentOutOfRangeException unmapped)
        {
            log.Write(LogLevel.Warning, "analytics", unmapped.Message);
            return;
        }

        lock (gate)
        {
            pending.Add(relayed);
        }
    }

    /// <summary>Sends what has gathered since the last send, if anything.</summary>
    public async Task FlushAsync()
    {
        List<RelayedEvent> events;
        lock (gate)
        {
            if (pending.Count == 0)
            {
                return;
            }

            events = pending;
            pending = [];
        }

        try
        {
            using var response = await http.PostAsJsonAsync(
                Route,
                new RelayedBatch(installation, "windows", appVersion, events),
                Json).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                log.Write(LogLevel.Info, "analytics", $"The relay refused {events.Count} events ({(int)response.StatusCode})");
            }
        }
        catch (Exception failure) when (failure is HttpRequestException or TaskCanceledException or ObjectDisposedException)
        {
            log.Write(LogLevel.Info, "analytics", $"{events.Count} events were not sent ({failure.GetType().Name})");
        }
    }

    /// <summary>Stops the minute's send and tries the last batch, waiting no more than a few seconds.</summary>
    public void Dispose()
    {
        timer.Dispose();
        FlushAsync().Wait(LastSendLimit);
        http.Dispose();
    }
}
