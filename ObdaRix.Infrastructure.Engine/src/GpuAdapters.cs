using System.Runtime.InteropServices;
using System.Text;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>Enumerates DXGI adapters for the settings list and segregates software renderers from real GPUs.</summary>
public static partial class GpuAdapters
{
    /// <summary>
    /// Interface id passed to CreateDXGIFactory1; the returned pointer is used through raw vtable
    /// slots, so it must be the IDXGIFactory1 layout.
    /// </summary>
    private static readonly Guid Factory1 = new("770aae78-f26f-4dba-a829-253c83d1b387");

    // COM vtable slots (IUnknown + 3, then the derived methods in declaration order).
    private const int EnumAdapters1Slot = 12; // IDXGIFactory1::EnumAdapters1
    /// <summary>
    /// Slot 10 assumes IDXGIAdapter1 derives from IDXGIAdapter and IDXGIObject; a wrong index calls
    /// an unrelated method.
    /// </summary>
    private const int GetDesc1Slot = 10; // IDXGIAdapter1::GetDesc1
    private const uint SoftwareAdapter = 0x2;
    private const int Success = 0;

    // A virtual display adapter has a LUID and enumerates like a GPU;
    // the driver reports it as an indirect display device.
    private const int AdapterTypeQuery = 15;
    /// <summary>
    /// Bit tested in the flags word that the adapter-type query writes; any other set bit is
    /// ignored.
    /// </summary>
    private const uint IndirectDisplayDevice = 0x40;

    [LibraryImport("gdi32.dll")]
    private static unsafe partial int D3DKMTOpenAdapterFromLuid(OpenAdapterFromLuid* open);

    [LibraryImport("gdi32.dll")]
    private static unsafe partial int D3DKMTQueryAdapterInfo(QueryAdapterInfo* query);

    [LibraryImport("gdi32.dll")]
    private static unsafe partial int D3DKMTCloseAdapter(CloseAdapter* close);

    [LibraryImport("dxgi.dll")]
    private static unsafe partial int CreateDXGIFactory1(in Guid interfaceId, out nint factory);

    /// <summary>One line per adapter, for the log.</summary>
    public static string Describe()
    {
        var adapters = List();
        // Null means the enumeration itself failed, which the log reports apart from an empty
        // machine.
        if (adapters is null)
            return "GPU: DXGI lists none" + Environment.NewLine;
        var lines = new StringBuilder();
        foreach (var entry in adapters)
            lines.AppendLine(
                $"GPU: {entry.Name}, PCI {entry.Vendor:X4}:{entry.Device:X4}, LUID {entry.Adapter.Luid:X}{(entry.IsSoftware ? ", software" : "")}{(entry.IsIndirect ? ", indirect display" : "")}");
        return lines.ToString();
    }

    /// <summary>Enumerates the real GPUs for the settings list.</summary>
    public static IReadOnlyList<Gpu> Hardware() => (List() ?? [])
        .Where(gpu => !gpu.IsSoftware && !gpu.IsIndirect)
        .Select(gpu => new Gpu(gpu.Adapter, gpu.Name, $"{gpu.Vendor:X4}:{gpu.Device:X4} {gpu.Name}"))
        .ToList();

    private sealed record Listed(
        GpuAdapter Adapter, string Name, uint Vendor, uint Device, bool IsSoftware, bool IsIndirect);

    /// <summary>Every adapter DXGI lists, or null when the listing itself failed.</summary>
    private static unsafe List<Listed>? List()
    {
        if (CreateDXGIFactory1(in Factory1, out var factory) != Success)
            return null;
        try
        {
            var listed = new List<Listed>();
            var enumAdapters = (delegate* unmanaged[Stdcall]<nint, uint, nint*, int>)Slot(factory, EnumAdapters1Slot);
            // The listing ends at the first index DXGI has no adapter for.
            nint adapter;
            for (uint index = 0; enumAdapters(factory, index, &adapter) == Success; index++)
            {
                try
                {
                    var getDescription = (delegate* unmanaged[Stdcall]<nint, AdapterDescription*, int>)Slot(adapter, GetDesc1Slot);
                    AdapterDescription description;
                    if (getDescription(adapter, &description) != Success)
                        continue;
                    listed.Add(new Listed(
                        new GpuAdapter((long)description.LuidHigh << 32 | description.LuidLow),
                        new string(description.Name),
                        description.VendorId,
                        description.DeviceId,
                        (description.Flags & SoftwareAdapter) != 0,
                        IsIndirectDisplay(description.LuidLow, description.LuidHigh)));
                }
                finally
                {
                    Marshal.Release(adapter);
                }
            }
            return listed;
        }
        finally
        {
            Marshal.Release(factory);
        }
    }

    /// <summary>Whether the adapter is an indirect-display device rather than a GPU.</summary>
    private static unsafe bool IsIndirectDisplay(uint luidLow, int luidHigh)
    {
        var open = new OpenAdapterFromLuid { LuidLow = luidLow, LuidHigh = luidHigh };
        // An adapter that cannot be opened by LUID counts as a real GPU rather than hiding it.
        if (D3DKMTOpenAdapterFromLuid(&open) != Success)
            return false;
        uint flags = 0;
        var query = new QueryAdapterInfo
        {
            Adapter = open.Adapter,
            Type = AdapterTypeQuery,
            Data = &flags,
            DataSize = sizeof(uint),
        };
        // The result is kept so the handle is closed whatever the query returned.
        var result = D3DKMTQueryAdapterInfo(&query);
        var close = new CloseAdapter { Adapter = open.Adapter };
        D3DKMTCloseAdapter(&close);
        // A failed query also counts as not indirect, matching the open failure above.
        return result == Success && (flags & IndirectDisplayDevice) != 0;
    }

    /// <summary>A COM method by its vtable slot.</summary>
    private static unsafe nint Slot(nint instance, int slot) =>
        ((nint*)*(nint*)instance)[slot];

    /// <summary>The adapter description DXGI fills in.</summary>
    internal unsafe struct AdapterDescription
    {
        /// <summary>
        /// Field order and sizes must match the DXGI description struct exactly, since DXGI writes
        /// into it directly.
        /// </summary>
        public fixed char Name[128];
        public uint VendorId;
        public uint DeviceId;
        public uint SubsystemId;
        public uint Revision;
        public nuint DedicatedVideoMemory;
        public nuint DedicatedSystemMemory;
        public nuint SharedSystemMemory;
        /// <summary>
        /// The LUID is split into a low unsigned half and a signed high half, as the kernel thunks
        /// expect.
        /// </summary>
        public uint LuidLow;
        public int LuidHigh;
        public uint Flags;
    }

    internal struct QueryAdapterInfo
    {
        public uint Adapter;
        public int Type;
        public unsafe void* Data;
        public uint DataSize;
    }

    internal struct OpenAdapterFromLuid
    {
        public uint LuidLow;
        public int LuidHigh;
        public uint Adapter;
    }

    private struct CloseAdapter
    {
        public uint Adapter;
    }
}

/// <summary>Starts the console app through the native launcher.</summary>
public sealed class LauncherAppStarter(ILog log) : IConsoleAppStarter
{
    /// <summary>Launches the console app off the calling thread.</summary>
    public void Start() => Task.Run(() =>
    {
        // A zero result means started; otherwise the native error code is logged and nothing is
        // retried.
        var result = EngineNative.StartConsoleApp(out var processId, out var nativeError);
        if (result == 0)
            log.Write(LogLevel.Info, "console", $"The launcher started the app as process {processId}");
        else
            log.Write(LogLevel.Warning, "console", $"The launcher did not start the app (error {nativeError})");
    });
}
