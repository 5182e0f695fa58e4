using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// The Configuration Manager's notification registration (cfgmgr32.h), through which the driver's
/// interface and device are watched for arrival and removal.
/// </summary>
internal static unsafe partial class WinDriver
{
    /// <summary>CM_NOTIFY_FILTER_TYPE_DEVICEINTERFACE and CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE.</summary>
    public const uint FilterDeviceInterface = 0, FilterDeviceHandle = 1;

    /// <summary>The callback is a PCM_NOTIFY_CALLBACK: (notification, context, action, event data, its size) to a CONFIGRET.</summary>
    [LibraryImport("cfgmgr32.dll")]
    public static partial uint CM_Register_Notification(NotifyFilter* filter, nint context,
        delegate* unmanaged<nint, nint, uint, nint, uint, uint> callback, out nint notifyContext);

    /// <summary>
    /// CM_NOTIFY_FILTER with the DeviceInterface and DeviceHandle members of its union; the union is as
    /// large as its largest member, an instance id of MAX_DEVICE_ID_LEN (200) characters.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 416)]
    public struct NotifyFilter
    {
        [FieldOffset(0)] public uint Size;
        [FieldOffset(4)] public uint Flags;
        [FieldOffset(8)] public uint FilterType;
        [FieldOffset(12)] public uint Reserved;
        [FieldOffset(16)] public Guid ClassGuid;
        [FieldOffset(16)] public nint Target;
    }
}
