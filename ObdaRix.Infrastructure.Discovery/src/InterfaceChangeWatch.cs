/*
 * Runs a callback once a burst of machine address changes has gone quiet. The native change
 * callback gets a handle to a one-shot timer as its context and pushes the timer back on every
 * change, so `changed` runs on a timer thread about 400 ms after the last one.
 */
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Tells the application an address of the machine appeared, disappeared or
/// changed. Registered with <c>iphlpapi.dll</c>.
/// </summary>
internal sealed partial class InterfaceChangeWatch : IDisposable
{
    /// <summary>A change keeps arriving while an address settles.</summary>
    private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(400);

    /// <summary>
    /// Created disabled; only OnChange arms it.
    /// </summary>
    private readonly System.Threading.Timer settle;
    private GCHandle<System.Threading.Timer> context;
    private readonly nint registration;

    /// <summary>AF_UNSPEC: IPv4 and IPv6 addresses alike.</summary>
    private const ushort AnyFamily = 0;

    public unsafe InterfaceChangeWatch(Action changed)
    {
        settle = new System.Threading.Timer(_ => changed(), null,
            System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        context = new GCHandle<System.Threading.Timer>(settle);
        // A zero initial-notification flag means existing addresses are not reported at
        // registration.
        var status = NotifyUnicastIpAddressChange(AnyFamily,
            &OnChange, GCHandle<System.Threading.Timer>.ToIntPtr(context), 0, out registration);
        // On failure no registration exists, so the handle and timer are released before throwing.
        if (status != 0)
        {
            context.Dispose();
            settle.Dispose();
            throw new System.ComponentModel.Win32Exception((int)status);
        }
    }

    [LibraryImport("iphlpapi.dll")]
    private static unsafe partial uint NotifyUnicastIpAddressChange(ushort family,
        delegate* unmanaged<nint, nint, uint, void> callback, nint callerContext, byte initialNotification,
        out nint notificationHandle);

    [LibraryImport("iphlpapi.dll")]
    private static partial uint CancelMibChangeNotify2(nint handle);

    public void Dispose()
    {
        // Cancelled first so no further change callback reads the handle freed next.
        CancelMibChangeNotify2(registration);
        context.Dispose();
        settle.Dispose();
    }

    /// <summary>
    /// Each change resets the due time with no period, so changes at 0 and 300 ms fire once, at 700
    /// ms.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void OnChange(nint context, nint row, uint notificationType)
        => GCHandle<System.Threading.Timer>.FromIntPtr(context).Target!
            .Change(Settle, System.Threading.Timeout.InfiniteTimeSpan);
}
