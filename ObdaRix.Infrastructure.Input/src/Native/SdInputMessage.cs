using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>
/// One input message as the helper (ObdaRixInput.exe) and the engine's secure input take it:
/// 48 bytes, after the magic "SDIP" and the layout version. Kind 1 is a pen sample, 2 a touch
/// contact, 3 an absolute pointer, 4 a wheel, 5 a key, 6 a typed character and 11 a relative
/// pointer; <see cref="SdInputWindowMessage"/> is kind 7. Flags 1 down, 2 up, 4 in range or in
/// contact, 8 barrel, 16 inverted, 32 cancelled, 64 more of the same frame follow.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdInputMessage
{
    public uint Magic;
    public uint Version;
    public uint Kind;
    /// <summary>The contact slot, the button, the scan code or the UTF-16 code unit, by kind.</summary>
    public uint PointerId;
    public uint Flags;
    public int X;
    public int Y;
    /// <summary>The tick count at which the input occurred, 0 when unknown.</summary>
    public uint Time;
    public uint Pressure;
    public int TiltX;
    public int TiltY;
    public uint Rotation;
}

/// <summary>Kind 7: places (command 0) or shows (1 normal, 2 maximised) a window through the helper.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdInputWindowMessage
{
    public uint Magic;
    public uint Version;
    public uint Kind;
    public uint Command;
    public ulong Window;
    public int X;
    public int Y;
    public int Width;
    public int Height;
}

/// <summary>
/// One pen packet in the WinTab link's ring: its serial number, time and state flags
/// (<see cref="WinTabLink"/>), position in screen pixels, pressure, and orientation in tenths of
/// a degree.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdWinTabPacket
{
    public uint Serial;
    public uint Time;
    public uint State;
    public int X;
    public int Y;
    public uint Pressure;
    public int Azimuth;
    public int Altitude;
    public int Twist;
}

/// <summary>
/// The WinTab link's shared section: a header the reader checks, the count of packets written
/// so far, and the ring they are written to in turn.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdWinTabShared
{
    public uint Magic;
    public uint Version;
    public uint Written;
    public uint PressureMaximum;
    public SdWinTabPackets Packets;
}
