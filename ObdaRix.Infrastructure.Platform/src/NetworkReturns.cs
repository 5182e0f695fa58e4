using System.Net.NetworkInformation;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Tells its caller when the PC's network route comes back.
/// </summary>
/// <remarks>
/// NetworkAvailabilityChanged fires from a thread-pool thread (and can fire repeatedly as an adapter comes and
/// goes, so the caller decides how to react to being told more than once). Dispose deregisters — the event is
/// static, so an undisposed subscriber would stay rooted and keep being told.
/// </remarks>
public sealed class NetworkReturns : IDisposable
{
    private readonly Action returned;

    public NetworkReturns(Action returned)
    {
        this.returned = returned;

        // Subscribes in the constructor, so a network return may be reported before the
        // constructor's caller has stored this instance.
        NetworkChange.NetworkAvailabilityChanged += Changed;
    }

    public void Dispose()
    {
        NetworkChange.NetworkAvailabilityChanged -= Changed;
    }

    private void Changed(object? sender, NetworkAvailabilityEventArgs change)
    {
        // Losing the network is ignored; only a return is reported.
        if (change.IsAvailable)
        {
            returned();
        }
    }
}
