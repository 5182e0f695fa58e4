using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace ObdaRix.Infrastructure.Discovery;

/// PnP identity for a network adapter: the PnP instance ID recorded under the
/// network class key, and the hardware and compatible IDs the configuration
/// manager reports for that device.
internal static partial class DeviceLookup
{
    private const string NetworkClassKey =
        @"SYSTEM\CurrentControlSet\Control\Network\{4D36E972-E325-11CE-BFC1-08002BE10318}";

    // CM_DRP_HARDWAREID and CM_DRP_COMPATIBLEIDS, the two registry properties
    // an adapter reports its silicon under.
    private const uint HardwareIdProperty = 0x1;
    private const uint CompatibleIdsProperty = 0x2;

    [LibraryImport("cfgmgr32.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial uint CM_Locate_DevNodeW(out uint devInst, string deviceId, uint flags);

    [LibraryImport("cfgmgr32.dll")]
    private static partial uint CM_Get_DevNode_Registry_PropertyW(
        uint devInst,
        uint property,
        out uint dataType,
        byte[] buffer,
        ref uint length,
        uint flags);

    /// The instance ID recorded in the adapter's per-device registry key, or
    /// `null` when the adapter has never been registered.
    public static string? InstanceId(string adapterGuid)
    {
        using RegistryKey? key = Registry.LocalMachine.OpenSubKey(
            NetworkClassKey + @"\" + adapterGuid + @"\Connection");
        return key?.GetValue("PnpInstanceID") as string;
    }

    /// Hardware and compatible IDs reported in the adapter's configuration
    /// space, or empty when the device cannot be located.
    public static IReadOnlyList<string> HardwareIds(string instanceId)
    {
        // A nonzero configuration-manager result means the device is not present, reported as no
        // IDs.
        if (CM_Locate_DevNodeW(out uint node, instanceId, 0) != 0)
        {
            return [];
        }

        List<string> ids = [];
        ids.AddRange(Property(node, HardwareIdProperty));
        ids.AddRange(Property(node, CompatibleIdsProperty));
        return ids;
    }

    private static IEnumerable<string> Property(uint node, uint property)
    {
        // Properties longer than 2048 bytes fail the call and are treated as absent rather than
        // retried.
        byte[] buffer = new byte[2048];
        uint length = (uint)buffer.Length;
        if (CM_Get_DevNode_Registry_PropertyW(node, property, out _, buffer, ref length, 0) != 0)
        {
            return [];
        }
        // The property is a UTF-16 multi-string; splitting on NUL with empty entries removed drops
        // the double-NUL terminator.
        return System.Text.Encoding.Unicode
            .GetString(buffer, 0, (int)length)
            .Split('\0', StringSplitOptions.RemoveEmptyEntries);
    }
}
