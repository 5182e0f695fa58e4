using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>The Configuration Manager's device interface lists and notifications (cfgmgr32.h).</summary>
internal static unsafe partial class Win32
{
    /// <summary>CR_SUCCESS.</summary>
    private const uint Success = 0;

    /// <summary>ERROR_INVALID_DATA: the Windows error given for a CONFIGRET that maps to none.</summary>
    private const uint ErrorInvalidData = 13;

    /// <summary>
    /// Registers the callback for arrivals and removals of the interface class; 0 when Windows
    /// refused, with the reason as a Windows error.
    /// </summary>
    public static nint RegisterDevice(in Guid interfaceClass, delegate* unmanaged<nint, nint, uint, nint, uint, uint> callback,
        nint context, out uint error)
    {
        var filter = new WinDriver.NotifyFilter
        {
            Size = (uint)sizeof(WinDriver.NotifyFilter),
            FilterType = WinDriver.FilterDeviceInterface,
            ClassGuid = interfaceClass,
        };
        uint result = WinDriver.CM_Register_Notification(&filter, context, callback, out nint notification);
        error = result == Success ? 0 : CM_MapCrToWin32Err(result, ErrorInvalidData);
        return result == Success ? notification : 0;
    }

    [LibraryImport("cfgmgr32.dll", EntryPoint = "CM_Unregister_Notification")]
    public static partial uint UnregisterNotification(nint notifyContext);

    /// <summary>The size in characters of the list of present interfaces of the class, its terminators included.</summary>
    [LibraryImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_List_SizeW")]
    public static partial uint InterfaceListSize(out uint length, in Guid interfaceClassGuid, nint deviceId, uint flags);

    /// <summary>The present interfaces of the class, as a list of strings ending in an empty one.</summary>
    [LibraryImport("cfgmgr32.dll", EntryPoint = "CM_Get_Device_Interface_ListW")]
    public static partial uint InterfaceList(in Guid interfaceClassGuid, nint deviceId, char* buffer, uint bufferLength, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_MapCrToWin32Err(uint configRet, uint defaultError);
}
