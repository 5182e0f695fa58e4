using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>Raw input (winuser.h) from user32, and the HID report parser (hidpi.h) from hid.dll.</summary>
internal static unsafe partial class RawInput
{
    /// <summary>(uint)-1 on error; with no data buffer, the size needed is written to size.</summary>
    [LibraryImport("user32.dll")]
    public static partial uint GetRawInputData(nint rawInput, uint command, void* data, ref uint size, uint headerSize);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool RegisterRawInputDevices(in RawInputDevice rawInputDevices, uint numDevices, uint size);

    /// <summary>(uint)-1 on error; with no data buffer, the size needed is written to size.</summary>
    [LibraryImport("user32.dll", EntryPoint = "GetRawInputDeviceInfoW")]
    public static partial uint GetRawInputDeviceInfo(nint device, uint command, void* data, ref uint size);

    /// <summary>Returns an NTSTATUS: HIDP_STATUS_SUCCESS is 0x00110000.</summary>
    [LibraryImport("hid.dll")]
    public static partial int HidP_GetCaps(nint preparsedData, out HidCaps capabilities);

    /// <summary>Report type is a HIDP_REPORT_TYPE: 0 is HidP_Input.</summary>
    [LibraryImport("hid.dll")]
    public static partial int HidP_GetValueCaps(int reportType, HidValueCaps* valueCaps, ref ushort valueCapsLength,
        nint preparsedData);

    /// <summary>The usages of the page that are on in the report; length is the list's room going in and its count coming out.</summary>
    [LibraryImport("hid.dll")]
    public static partial int HidP_GetUsages(int reportType, ushort usagePage, ushort linkCollection, ushort* usageList,
        ref uint usageLength, nint preparsedData, byte* report, uint reportLength);

    [LibraryImport("hid.dll")]
    public static partial int HidP_GetUsageValue(int reportType, ushort usagePage, ushort linkCollection, ushort usage,
        out uint usageValue, nint preparsedData, byte* report, uint reportLength);
}

/// <summary>RAWINPUTHEADER.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RawInputHeader
{
    public uint Type;
    public uint Size;
    public nint Device;
    public nuint WParam;
}

/// <summary>RAWHID without its trailing data: Count reports of ReportSize bytes each follow it.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RawHid
{
    public uint ReportSize;
    public uint Count;
}

/// <summary>RAWINPUTDEVICE.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct RawInputDevice
{
    public ushort UsagePage;
    public ushort Usage;
    public uint Flags;
    public nint Target;
}

/// <summary>HIDP_CAPS.</summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct HidCaps
{
    public ushort Usage;
    public ushort UsagePage;
    public ushort InputReportByteLength;
    public ushort OutputReportByteLength;
    public ushort FeatureReportByteLength;
    public fixed ushort Reserved[17];
    public ushort NumberLinkCollectionNodes;
    public ushort NumberInputButtonCaps;
    public ushort NumberInputValueCaps;
    public ushort NumberInputDataIndices;
    public ushort NumberOutputButtonCaps;
    public ushort NumberOutputValueCaps;
    public ushort NumberOutputDataIndices;
    public ushort NumberFeatureButtonCaps;
    public ushort NumberFeatureValueCaps;
    public ushort NumberFeatureDataIndices;
}

/// <summary>
/// HIDP_VALUE_CAPS, with both members of its closing union: Range (UsageMin to DataIndexMax) when
/// IsRange is set, NotRange (Usage, ...) otherwise.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 72)]
internal struct HidValueCaps
{
    [FieldOffset(0)] public ushort UsagePage;
    [FieldOffset(2)] public byte ReportID;
    [FieldOffset(3)] public byte IsAlias;
    [FieldOffset(4)] public ushort BitField;
    [FieldOffset(6)] public ushort LinkCollection;
    [FieldOffset(8)] public ushort LinkUsage;
    [FieldOffset(10)] public ushort LinkUsagePage;
    [FieldOffset(12)] public byte IsRange;
    [FieldOffset(13)] public byte IsStringRange;
    [FieldOffset(14)] public byte IsDesignatorRange;
    [FieldOffset(15)] public byte IsAbsolute;
    [FieldOffset(16)] public byte HasNull;
    [FieldOffset(18)] public ushort BitSize;
    [FieldOffset(20)] public ushort ReportCount;
    [FieldOffset(32)] public uint UnitsExp;
    [FieldOffset(36)] public uint Units;
    [FieldOffset(40)] public int LogicalMin;
    [FieldOffset(44)] public int LogicalMax;
    [FieldOffset(48)] public int PhysicalMin;
    [FieldOffset(52)] public int PhysicalMax;
    [FieldOffset(56)] public ushort UsageMin;
    [FieldOffset(58)] public ushort UsageMax;
    [FieldOffset(56)] public ushort Usage;

    /// <summary>Whether the value carries the usage on the page, by itself or within its range.</summary>
    public readonly bool Holds(ushort page, ushort usage) =>
        UsagePage == page && (IsRange != 0 ? usage >= UsageMin && usage <= UsageMax : Usage == usage);
}
