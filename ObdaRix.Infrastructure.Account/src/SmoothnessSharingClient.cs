using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Sends a smoothness result the person chose to share to the backend. The result's id makes a
/// repeated send the same contribution, so the post may be sent again.
/// </summary>
internal sealed class SmoothnessSharingClient(BackendClient client) : ISmoothnessSharing
{
    public const string Route = "v1/smoothness-results";

    public async Task<SmoothnessShareFailure?> ShareAsync(SharedSmoothnessResult result, CancellationToken cancellation)
    {
        try
        {
            await client.PostAsync(
                Route,
                SmoothnessSharePayload.Of(result),
                AccountJsonContext.Default.SmoothnessSharePayload,
                AccountJsonContext.Default.ServerTimeAnswer,
                resendable: true,
                cancellation).ConfigureAwait(false);
            return null;
        }
        catch (BackendCallException refused)
        {
            return refused.Failure switch
            {
                BackendFailure.Unreachable => SmoothnessShareFailure.Offline,
                BackendFailure.ServiceUnavailable or BackendFailure.TooManyAttempts => SmoothnessShareFailure.Unavailable,
                _ => SmoothnessShareFailure.Refused,
            };
        }
    }
}
