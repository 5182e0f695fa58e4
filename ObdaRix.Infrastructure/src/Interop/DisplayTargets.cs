/*
 * Lists the currently active displays with each source's GDI device name and its target's adapter,
 * id, friendly name and device path. ActivePaths fetches the active path array, then Active sends
 * one source and one target name request per path, each stamped by Header with its type and full
 * struct size.
 */
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

internal readonly record struct DisplayTarget(
    string GdiName,
    long Adapter,
    uint TargetId,
    string FriendlyName,
    string DevicePath);

internal static partial class DisplayTargets
{
    private const int Success = 0;

    private const int ErrorInsufficientBuffer = 122;

    private const int Attempts = 3;

    private const uint QueryActivePaths = 0x2;

    private const uint DeviceInfoSourceName = 1;

    private const uint DeviceInfoTargetName = 2;

    public static unsafe IReadOnlyList<DisplayTarget> Active()
    {
        var targets = new List<DisplayTarget>();
        foreach (var path in ActivePaths())
        {
            var source = new SourceDeviceName
            {
                Header = Header<SourceDeviceName>(
                    DeviceInfoSourceName,
                    path.SourceAdapter,
                    path.SourceId),
            };
            var target = new TargetDeviceName
            {
                Header = Header<TargetDeviceName>(
                    DeviceInfoTargetName,
                    path.TargetAdapter,
                    path.TargetId),
            };
            // A path whose source name request fails is skipped, while a failed target request
            // below only leaves the friendly name and device path empty.
            if (DisplayConfigGetDeviceInfo(&source.Header) != Success)
            {
                continue;
            }

            var names = DisplayConfigGetDeviceInfo(&target.Header) == Success;
            targets.Add(new DisplayTarget(
                new string(source.GdiName),
                path.TargetAdapter,
                path.TargetId,
                names ? new string(target.FriendlyName) : "",
                names ? new string(target.DevicePath) : ""));
        }

        return targets;
    }

    private static unsafe DisplayPath[] ActivePaths()
    {
        // Counts can change between the size query and QueryDisplayConfig, such as when a display
        // is attached, which the query reports as ERROR_INSUFFICIENT_BUFFER; sizes are then
        // fetched again, up to three tries.
        for (var retry = 0; retry < Attempts; retry++)
        {
            if (GetDisplayConfigBufferSizes(QueryActivePaths, out var pathCount, out var modeCount) != Success)
            {
                return [];
            }

            var paths = new DisplayPath[pathCount];
            var modes = new DisplayMode[modeCount];
            int result;
            fixed (DisplayPath* pathPointer = paths)
            fixed (DisplayMode* modePointer = modes)
            {
                result = QueryDisplayConfig(
                    QueryActivePaths,
                    ref pathCount,
                    pathPointer,
                    ref modeCount,
                    modePointer,
                    null);
            }

            if (result != ErrorInsufficientBuffer)
            {
                // QueryDisplayConfig rewrites pathCount with the number it filled, so the array is
                // cut to that: sized for 3 paths but given 2, the result is paths[..2]; any other
                // error yields an empty array.
                return result == Success ? paths[..(int)pathCount] : [];
            }
        }

        return [];
    }

    /// <summary>
    /// Size covers the whole request struct T, not just the header, because the API writes the name
    /// fields that follow the header in the same buffer.
    /// </summary>
    private static unsafe DeviceInfoHeader Header<T>(uint type, long adapter, uint id) where T : unmanaged => new()
    {
        Type = type,
        Size = (uint)sizeof(T),
        Adapter = adapter,
        Id = id,
    };

    /// <summary>
    /// Pack = 4 ends the header at 20 bytes instead of padding it to 24, so the fields after it in
    /// the request structs sit at the native offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DeviceInfoHeader
    {
        public uint Type;

        public uint Size;

        public long Adapter;

        public uint Id;
    }

    /// <summary>
    /// Only the adapter and id fields read by Active are declared; Size = 72 keeps each array
    /// element at the native stride so QueryDisplayConfig's writes line up.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 72)]
    private struct DisplayPath
    {
        [FieldOffset(0)]
        public long SourceAdapter;

        [FieldOffset(8)]
        public uint SourceId;

        [FieldOffset(20)]
        public long TargetAdapter;

        [FieldOffset(28)]
        public uint TargetId;
    }

    private unsafe struct SourceDeviceName
    {
        public DeviceInfoHeader Header;

        public fixed char GdiName[32];
    }

    private unsafe struct TargetDeviceName
    {
        public DeviceInfoHeader Header;

        public uint Flags;

        public uint OutputTechnology;

        public ushort EdidManufacturerId;

        public ushort EdidProductCodeId;

        public uint ConnectorInstance;

        public fixed char FriendlyName[64];

        public fixed char DevicePath[128];
    }

    [LibraryImport("user32.dll")]
    private static unsafe partial int DisplayConfigGetDeviceInfo(DeviceInfoHeader* request);

    [LibraryImport("user32.dll")]
    private static partial int GetDisplayConfigBufferSizes(
        uint flags,
        out uint pathCount,
        out uint modeCount);

    [LibraryImport("user32.dll")]
    private static unsafe partial int QueryDisplayConfig(
        uint flags,
        ref uint pathCount,
        DisplayPath* paths,
        ref uint modeCount,
        DisplayMode* modes,
        void* topologyId);
}
