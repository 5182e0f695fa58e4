using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Raw surface of <c>dnsapi.dll</c>: Win32 DNS-SD (<c>DnsService*</c>). Kept to
/// the structs, constants and entry points the discovery backend reads.
/// </summary>
internal static unsafe partial class DnsSdApi
{
    /// <summary>The query was accepted and the callback will be reported.</summary>
    public const int RequestPending = 9506;                  // DNS_REQUEST_PENDING

    private const uint FreeRecordList = 1;                   // DNS_FREE_TYPE
    private const ushort PointerRecord = 12;                 // DNS_TYPE_PTR

    /// <summary>Sends a multicast PTR query; answers arrive on the callback's thread.</summary>
    [LibraryImport("dnsapi.dll")]
    public static partial int DnsServiceBrowse(nint request, nint cancel);

    [LibraryImport("dnsapi.dll")]
    public static partial int DnsServiceBrowseCancel(nint cancel);

    [LibraryImport("dnsapi.dll")]
    public static partial int DnsServiceResolve(nint request, nint cancel);

    [LibraryImport("dnsapi.dll")]
    public static partial int DnsServiceResolveCancel(nint cancel);

    [LibraryImport("dnsapi.dll")]
    private static partial void DnsServiceFreeInstance(nint instance);

    [LibraryImport("dnsapi.dll")]
    private static partial void DnsRecordListFree(nint records, uint freeType);

    /// <summary>
    /// The instance names a browse answer announces: PTR records of the queried type,
    /// each with whether its time to live is non-zero.
    /// </summary>
    public static IReadOnlyList<(string Name, bool IsAlive)> ReadBrowse(nint records)
    {
        var found = new List<(string, bool)>();
        // Records form a singly linked list through pNext, the first field, and a zero pointer
        // ends it; a null answer yields an empty list.
        for (var pointer = records; pointer != 0; pointer = Marshal.ReadIntPtr(pointer))
        {
            // The record header is pNext, pName, then wType, so the type sits two pointers in; on
            // 64-bit that is offset 16.
            var type = (ushort)Marshal.ReadInt16(pointer, 2 * nint.Size); // wType
            // Answers may carry SRV, TXT or address records too; only PTR names instances.
            if (type != PointerRecord) continue;
            // After wType, wDataLength and the 32-bit flags comes dwTtl, eight bytes past the
            // type; a zero TTL marks a goodbye for an instance that is leaving.
            var isAlive = Marshal.ReadInt32(pointer, 2 * nint.Size + 8) != 0; // dwTtl
            // The data union starts eight bytes after dwTtl and a reserved field; for PTR its
            // first member is the name pointer, so on 64-bit it is read at offset 32.
            var name = Marshal.PtrToStringUni(Marshal.ReadIntPtr(pointer, 2 * nint.Size + 16)); // Data.PTR.pNameHost

            if (name is not null) found.Add((name, isAlive));
        }
        return found;
    }

    /// <summary>Frees an answer of <see cref="DnsServiceBrowse"/>.</summary>
    public static void FreeBrowse(nint records)
        => DnsRecordListFree(records, FreeRecordList);

    /// <summary>
    /// The resolved instance named by a resolve answer, or <c>null</c> when there is none.
    /// </summary>
    public static Resolved? ReadInstance(nint pointer)
    {
        if (pointer == 0) return null;
        // The instance is copied out by value; every string and address it points to stays valid
        // only until FreeInstance.
        var instance = Marshal.PtrToStructure<Instance>(pointer);
        var text = new List<KeyValuePair<string, string>>();
        for (var index = 0; index < instance.PropertyCount; index++)
        {
            // Keys and Values are parallel pointer arrays of PropertyCount entries; a null key
            // drops its pair, and a null value becomes an empty string.
            var key = Marshal.PtrToStringUni(Marshal.ReadIntPtr(instance.Keys, index * sizeof(nint)));
            var value = Marshal.PtrToStringUni(Marshal.ReadIntPtr(instance.Values, index * sizeof(nint)));
            if (key is not null) text.Add(new KeyValuePair<string, string>(key, value ?? ""));
        }
        return new Resolved(
            Marshal.PtrToStringUni(instance.InstanceName) ?? "",
            instance.Port,
            instance.InterfaceIndex,
            Bytes(instance.Ip4, 4),
            Bytes(instance.Ip6, 16),
            text);
    }

    /// <summary>Frees an answer of <see cref="DnsServiceResolve"/>.</summary>
    public static void FreeInstance(nint instance)
        => DnsServiceFreeInstance(instance);

    /// <summary>
    /// Copies a fixed number of address bytes, 4 for IPv4 and 16 for IPv6, so the result outlives
    /// the freed answer; a null pointer means the family was not reported.
    /// </summary>
    private static byte[]? Bytes(nint pointer, int length)
    {
        if (pointer == 0) return null;
        var bytes = new byte[length];
        Marshal.Copy(pointer, bytes, 0, length);
        return bytes;
    }

    /// <summary>
    /// The browse and resolve request block. Version 1 selects the callback form
    /// that reports status, context and answer.
    /// </summary>
    public struct Request
    {
        public uint Version;
        public uint InterfaceIndex;
        public nint QueryName;
        public nint Callback; // an [UnmanagedCallersOnly] entry point
        public nint Context;
    }

    /// <summary>
    /// The outcome of a resolve, copied out of the answer block that
    /// <see cref="FreeInstance"/> releases.
    /// </summary>
    public sealed record Resolved(string InstanceName,
        ushort Port,
        uint InterfaceIndex,
        byte[]? Ip4,
        byte[]? Ip6,
        IReadOnlyList<KeyValuePair<string, string>> Text);

    /// <summary>
    /// <c>DNS_SERVICE_INSTANCE</c>. The addresses are pointers, null when absent.
    /// </summary>
    private struct Instance
    {
        public nint InstanceName;
        public nint HostName;
        public nint Ip4;
        public nint Ip6;
        /// <summary>
        /// Field order and widths must match DNS_SERVICE_INSTANCE exactly, since the whole block is
        /// marshalled by layout.
        /// </summary>
        public ushort Port;
        public ushort Priority;
        public ushort Weight;
        public uint PropertyCount;
        public nint Keys;
        public nint Values;
        public uint InterfaceIndex;
    }
}
