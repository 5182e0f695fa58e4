using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// Whether the Wi-Fi profile a wireless interface is connected with belongs to every user of
/// this computer rather than to one account, read through the WLAN API. Only an all-user profile
/// connects before anyone signs in.
/// </summary>
public sealed partial class WindowsWifiProfiles : IWifiProfiles
{
    private const uint ClientVersion = 2;                // Windows Vista and later
    private const uint CurrentConnection = 7;            // wlan_intf_opcode_current_connection
    private const uint UserProfile = 0x2;                // WLAN_PROFILE_USER
    private const int ProfileNameOffset = 8;             // WLAN_CONNECTION_ATTRIBUTES.strProfileName
    private const int ProfileInfoSize = 256 * 2 + 4;     // WLAN_PROFILE_INFO
    private const int ProfileListHeader = 8;             // dwNumberOfItems, dwIndex

    public bool IsSharedWithAllUsers(LinkInterfaceId wifi)
    {
        if (!InterfaceIds.TryIndex(wifi, out var index) || AdapterGuid(index) is not { } adapter) return false;
        if (WlanOpenHandle(ClientVersion, 0, out _, out var client) != 0) return false;
        try
        {
            // Not connected, or not a wireless interface: no profile is in use.
            if (WlanQueryInterface(client, in adapter, CurrentConnection, 0, out _, out var attributes, 0) != 0)
                return false;
            string? profile;
            try { profile = Marshal.PtrToStringUni(attributes + ProfileNameOffset); }
            finally { WlanFreeMemory(attributes); }

            if (string.IsNullOrEmpty(profile) || WlanGetProfileList(client, in adapter, 0, out var list) != 0)
                return false;
            try
            {
                var count = Marshal.ReadInt32(list);
                for (var item = 0; item < count; item++)
                {
                    var info = list + ProfileListHeader + item * ProfileInfoSize;
                    if (Marshal.PtrToStringUni(info) == profile)
                        return ((uint)Marshal.ReadInt32(info, 256 * 2) & UserProfile) == 0;
                }
                return false;
            }
            finally { WlanFreeMemory(list); }
        }
        finally { WlanCloseHandle(client, 0); }
    }

    /// <summary>The adapter GUID behind a kernel interface index, found as the adapter inventory finds indexes.</summary>
    private static Guid? AdapterGuid(uint index)
    {
        foreach (var adapter in NetworkInterface.GetAllNetworkInterfaces())
        {
            var properties = adapter.GetIPProperties();
            var found = adapter.Supports(NetworkInterfaceComponent.IPv6)
                ? properties.GetIPv6Properties().Index
                : adapter.Supports(NetworkInterfaceComponent.IPv4) ? properties.GetIPv4Properties().Index : -1;
            if (found == index && Guid.TryParse(adapter.Id, out var guid)) return guid;
        }
        return null;
    }

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanOpenHandle(uint clientVersion, nint reserved, out uint negotiatedVersion, out nint clientHandle);

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanCloseHandle(nint clientHandle, nint reserved);

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanQueryInterface(nint clientHandle, in Guid interfaceGuid, uint opCode, nint reserved,
        out uint dataSize, out nint data, nint opcodeValueType);

    [LibraryImport("wlanapi.dll")]
    private static partial uint WlanGetProfileList(nint clientHandle, in Guid interfaceGuid, nint reserved, out nint profileList);

    [LibraryImport("wlanapi.dll")]
    private static partial void WlanFreeMemory(nint memory);
}
