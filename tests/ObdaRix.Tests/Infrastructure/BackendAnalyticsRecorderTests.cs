using System.Text.Json;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Analytics;

namespace ObdaRix.Tests.Infrastructure;

public sealed class BackendAnalyticsRecorderTests
{
    [Fact]
    public async Task EventsGoToTheRelayAsEventMappingNamesThem()
    {
        using var server = new LocalServer();
        var installation = Guid.NewGuid();
        // A single flush sends both events in one request.
        using var recorder = new BackendAnalyticsRecorder(server.Address, installation, "2.4.1", new TestLog());

        recorder.Record(new AnalyticsEvent.OnboardingProStepFinished(AccessibilityGranted: null, FilesOn: false));
        recorder.Record(new AnalyticsEvent.TimedCaptureTaken(5));
        await recorder.FlushAsync();

        var (method, path, body) = Assert.Single(server.Requests);
        Assert.Equal(("POST", "/" + BackendAnalyticsRecorder.Route), (method, path));
        var batch = JsonDocument.Parse(body).RootElement;
        Assert.Equal(installation.ToString("N"), batch.GetProperty("installationId").GetString());
        Assert.Equal("windows", batch.GetProperty("platform").GetString());
        // A null AccessibilityGranted is sent as "notNeeded" and a false FilesOn as "off"; the
        // installation id goes out as 32 hex digits with no hyphens.
        Assert.Equal(
            """[{"name":"onboarding_pro_step_finished","params":{"accessibility":"notNeeded","files":"off"}},{"name":"timed_capture_taken","params":{"seconds":5}}]""",
            batch.GetProperty("events").GetRawText());
    }
}
