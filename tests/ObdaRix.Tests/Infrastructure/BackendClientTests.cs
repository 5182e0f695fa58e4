using System.Text;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Account;
using ObdaRix.Tests.Application;

namespace ObdaRix.Tests.Infrastructure;

public sealed class BackendClientTests
{
    private static readonly DeviceDescription Device = new("Test PC", "hardware", "board", "1.0", "1", "10.0.26100", "windows");

    [Theory]
    [InlineData(400, """{"error":"invalid_email"}""", SignInFailure.NotAnEmail, 0)]
    [InlineData(429, """{"error":"too_many_requests","retryAfterSeconds":30}""", SignInFailure.TooManyAttempts, 30)]
    [InlineData(401, """{"error":"code_invalid"}""", SignInFailure.WrongCode, 0)]
    [InlineData(503, """{"error":"service_unavailable"}""", SignInFailure.ServiceUnavailable, 0)]
    public async Task AnErrorAnswerBecomesTheRefusalTheSignInScreenShows(int status, string answer, SignInFailure failure, int retryAfter)
    {
        using var server = new LocalServer((status, answer));
        using var backend = Backend(server, new Fakes.SecureStore());

        // The address is trimmed before it is sent, as the request body below shows.
        var outcome = await backend.RequestCodeAsync(" person@example.com ", CancellationToken.None);

        Assert.Equal(failure, outcome.Refusal?.Failure);
        // An answer without retryAfterSeconds gives a zero wait, not a missing one.
        Assert.Equal(TimeSpan.FromSeconds(retryAfter), outcome.Refusal?.RetryAfter);
        var request = Assert.Single(server.Requests);
        Assert.Equal(("POST", "/v1/auth/email/code", """{"email":"person@example.com"}"""), request);
    }

    [Fact]
    public async Task AnInvalidSessionOnRefreshSignsOutWithTheDeviceLimit()
    {
        using var server = new LocalServer((401, """{"error":"session_invalid","reason":"device_limit","limit":3}"""));
        var store = new Fakes.SecureStore();
        // The token alone makes the backend signed in, even though the snapshot does not parse.
        store.Write(WindowsAccountBackend.RecordName,
            Encoding.UTF8.GetBytes("""{"sessionToken":"token","accountId":"account-1","snapshot":"not.a.snapshot"}"""));
        using var backend = Backend(server, store);
        Assert.True(backend.IsSignedIn);

        var outcome = await backend.RefreshAsync(EntitlementRequest.Fetch, CancellationToken.None);

        // The session is refused on refresh, so the backend signs out, carries the device limit of
        // 3, and deletes the stored record.
        Assert.Equal(new EntitlementRefresh.SignedOut(3), outcome);
        Assert.False(backend.IsSignedIn);
        Assert.Equal(SecureReadStatus.Absent, store.Read(WindowsAccountBackend.RecordName).Status);
    }

    private static WindowsAccountBackend Backend(LocalServer server, ISecureStore store) => new(
        new AccountConfiguration(server.Address, "obdarix-test", new SnapshotTrust("test", new Dictionary<string, string>()), null!, null!, "Done"),
        store,
        new TestLog(),
        new SocketsHttpHandler(),
        Device,
        _ => false,
        TimeSpan.FromMilliseconds(10));
}
