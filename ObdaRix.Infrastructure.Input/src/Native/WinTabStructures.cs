using System.Runtime.CompilerServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>Fixed-size packet array used inside the shared-memory structs.</summary>
[InlineArray(WinTabLink.RingPackets)]
internal struct SdWinTabPackets
{
    /// <summary>
    /// InlineArray repeats this single field RingPackets times, giving 256 packets laid out inline.
    /// </summary>
    private SdWinTabPacket first;
}

/// <summary>
/// DISPLAYCONFIG_TARGET_DEVICE_NAME from the CCD API.
/// </summary>
internal unsafe struct TargetDeviceName
{
    public DeviceInfoHeader Header;
    public uint Flags;
    public uint OutputTechnology;
    public ushort EdidManufacturerId;
    public ushort EdidProductCodeId;
    public uint ConnectorInstance;
    /// <summary>
    /// These fixed UTF-16 buffers keep the struct blittable, so its size must match what the CCD
    /// API expects.
    /// </summary>
    public fixed char FriendlyName[64];
    public fixed char DevicePath[128];
}
