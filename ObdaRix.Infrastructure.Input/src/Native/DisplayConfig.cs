using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>The Connecting and Configuring Displays API (winuser.h, wingdi.h), as user32 declares it.</summary>
internal static unsafe partial class DisplayConfig
{
    /// <summary>DISPLAYCONFIG_PATH_ACTIVE.</summary>
    public const uint PathActive = 0x1;

    /// <summary>DISPLAYCONFIG_PATH_MODE_IDX_INVALID: no mode.</summary>
    public const uint Invalid = 0xFFFFFFFF;

    /// <summary>DISPLAYCONFIG_MODE_INFO_TYPE_SOURCE.</summary>
    public const uint ModeInfoTypeSource = 1;

    /// <summary>DISPLAYCONFIG_TOPOLOGY_ID: internal, clone, extend, external.</summary>
    public const uint TopologyInternal = 0x1, TopologyClone = 0x2, TopologyExtend = 0x4, TopologyExternal = 0x8;

    /// <summary>DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME.</summary>
    public const uint DeviceNameRequestType = 2;

    [LibraryImport("user32.dll")]
    public static partial int GetDisplayConfigBufferSizes(uint flags, out uint pathCount, out uint modeCount);

    /// <summary>Topology must be given with QDC_DATABASE_CURRENT and only then; the counts come back as those filled.</summary>
    [LibraryImport("user32.dll")]
    public static partial int QueryDisplayConfig(uint flags, ref uint pathCount, DisplayPath* paths, ref uint modeCount,
        DisplayMode* modes, uint* currentTopologyId);

    [LibraryImport("user32.dll")]
    public static partial int SetDisplayConfig(uint pathCount, DisplayPath* paths, uint modeCount, DisplayMode* modes, uint flags);

    /// <summary>The header's type and size say which request struct it begins.</summary>
    [LibraryImport("user32.dll")]
    public static partial int DisplayConfigGetDeviceInfo(DeviceInfoHeader* request);
}

/// <summary>LUID: the low part unsigned, the high part signed.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Luid
{
    public uint LowPart;
    public int HighPart;

    /// <summary>The whole 64 bits; the low part is widened unsigned so it never sign-extends into the high half.</summary>
    public readonly long Value => (long)HighPart << 32 | LowPart;
}

/// <summary>DISPLAYCONFIG_RATIONAL.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct Rational
{
    public uint Numerator;
    public uint Denominator;
}

/// <summary>DISPLAYCONFIG_PATH_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DisplayPath
{
    public PathSourceInfo Source;
    public PathTargetInfo Target;
    public uint Flags;
}

/// <summary>
/// DISPLAYCONFIG_PATH_SOURCE_INFO. In virtual-mode paths ModeInfoIndex holds the clone group in its
/// low 16 bits and the source mode in its high 16.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PathSourceInfo
{
    public Luid AdapterId;
    public uint Id;
    public uint ModeInfoIndex;
    public uint StatusFlags;
}

/// <summary>DISPLAYCONFIG_PATH_TARGET_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PathTargetInfo
{
    public Luid AdapterId;
    public uint Id;
    public uint ModeInfoIndex;
    public uint OutputTechnology;
    public uint Rotation;
    public uint Scaling;
    public Rational RefreshRate;
    public uint ScanLineOrdering;
    public int TargetAvailable;
    public uint StatusFlags;
}

/// <summary>
/// DISPLAYCONFIG_MODE_INFO with the source-mode member of its union (DISPLAYCONFIG_SOURCE_MODE:
/// width, height, pixel format, position), the one read and written here; 64 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
internal struct DisplayMode
{
    [FieldOffset(0)] public uint InfoType;
    [FieldOffset(4)] public uint Id;
    [FieldOffset(8)] public Luid AdapterId;
    [FieldOffset(16)] public uint Width;
    [FieldOffset(20)] public uint Height;
    [FieldOffset(24)] public uint PixelFormat;
    [FieldOffset(28)] public int PositionX;
    [FieldOffset(32)] public int PositionY;
}

/// <summary>DISPLAYCONFIG_DEVICE_INFO_HEADER.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct DeviceInfoHeader
{
    public uint Type;
    public uint Size;
    public Luid AdapterId;
    public uint Id;
}
