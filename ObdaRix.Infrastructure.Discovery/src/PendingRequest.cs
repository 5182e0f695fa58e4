using System.Collections.Concurrent;
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// A DNS-SD query in flight: one request block in native memory, one cancel
/// block, and — parked where the callback can reach it — the continuation the
/// answer belongs to. One per concurrent query, so any number may run at once.
/// </summary>
internal sealed class PendingRequest : IDisposable
{
    /// <summary>
    /// Callbacks receive only the id as context, so the live table maps it back to the request; ids
    /// come from a counter and are never reused.
    /// </summary>
    private static readonly ConcurrentDictionary<nint, PendingRequest> Live = new();
    private static long lastId;

    private readonly nint request;
    private readonly nint cancel;
    private readonly nint queryName;
    private readonly Action<uint, nint> answered;
    private readonly Func<nint, int> cancelCall;
    private readonly nint id = (nint)Interlocked.Increment(ref lastId);

    private PendingRequest(string name,
        uint interfaceIndex,
        nint callback,
        Action<uint, nint> answered,
        Func<nint, int> cancelCall)
    {
        this.answered = answered;
        this.cancelCall = cancelCall;
        queryName = Marshal.StringToHGlobalUni(name);
        cancel = Marshal.AllocHGlobal(nint.Size);
        // The cancel block starts zeroed and the native call fills it in; it must stay allocated
        // while the query is pending.
        Marshal.WriteIntPtr(cancel, 0);
        request = Marshal.AllocHGlobal(Marshal.SizeOf<DnsSdApi.Request>());
        Marshal.StructureToPtr(new DnsSdApi.Request
        {
            Version = 1,
            InterfaceIndex = interfaceIndex,
            QueryName = queryName,
            Callback = callback,
            Context = id,
        }, request, false);
    }

    /// <summary>Asks which instances of a service type exist, on every interface; null when the browse did not start.</summary>
    public static unsafe PendingRequest Browse(string serviceType, Action<uint, nint> answered)
        => new PendingRequest(serviceType, 0,
                (nint)(delegate* unmanaged<uint, nint, nint, void>)&OnBrowseAnswer, answered,
                DnsSdApi.DnsServiceBrowseCancel)
            .Start(DnsSdApi.DnsServiceBrowse);

    /// <summary>Asks where one instance lives, on one interface; null when the resolve did not start.</summary>
    public static unsafe PendingRequest Resolve(string instanceName, uint interfaceIndex, Action<uint, nint> answered)
        => new PendingRequest(instanceName, interfaceIndex,
                (nint)(delegate* unmanaged<uint, nint, nint, void>)&OnResolveAnswer, answered,
                DnsSdApi.DnsServiceResolveCancel)
            .Start(DnsSdApi.DnsServiceResolve);

    /// <summary>Withdraws the query; cancels a still-pending one first.</summary>
    public void Dispose()
    {
        // Only whichever of Dispose and Free removes the entry frees the memory, so the blocks are
        // never freed twice.
        if (Live.TryRemove(id, out _))
        {
            cancelCall(cancel);
            FreeMemory();
        }
    }

    /// <summary>Releases the blocks once the answer has been delivered.</summary>
    public void Free()
    {
        if (Live.TryRemove(id, out _)) FreeMemory();
    }

    private void FreeMemory()
    {
        Marshal.FreeHGlobal(request);
        Marshal.FreeHGlobal(cancel);
        Marshal.FreeHGlobal(queryName);
    }

    private PendingRequest Start(Func<nint, nint, int> call)
    {
        // Registered before the call, because an answer can arrive on another thread before the
        // call returns.
        Live[id] = this;
        if (call(request, cancel) == DnsSdApi.RequestPending) return this;

        // Any result other than pending means no callback will come, so the blocks are released at
        // once and null is returned.
        Free();
        return null!;
    }

    /// <summary>
    /// The entry points DNS-SD calls — on a worker thread, with the records of
    /// whatever the network announced. The continuation reads what it wants from
    /// the answer, which is freed here as soon as it returns.
    /// </summary>
    [UnmanagedCallersOnly]
    private static void OnBrowseAnswer(uint status, nint context, nint records)
    {
        Deliver(context, status, records);
        if (records != 0) DnsSdApi.FreeBrowse(records);
    }

    [UnmanagedCallersOnly]
    private static void OnResolveAnswer(uint status, nint context, nint instance)
    {
        Deliver(context, status, instance);
        if (instance != 0) DnsSdApi.FreeInstance(instance);
    }

    private static void Deliver(nint context, uint status, nint answer)
    {
        // An answer that arrives after removal finds no entry and is dropped, but is still freed
        // by the caller.
        if (Live.TryGetValue(context, out var pending)) pending.answered(status, answer);
    }
}
