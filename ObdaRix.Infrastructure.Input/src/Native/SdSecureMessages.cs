using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>
/// A question to the engine's secure input, 48 bytes like every secure input message: kind 8
/// asks for the focused text field, kind 9 for where a monitor (adapter and target) stands.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SdSecureQuery
{
    public uint Magic;
    public uint Version;
    public uint Kind;
    public uint TargetId;
    public uint AdapterLow;
    public int AdapterHigh;
    public fixed byte Reserved[24];
}

/// <summary>
/// The answer, of the kind asked. Flags: 1 found, 2 a caret is known, 4 the field hides what is
/// typed. X, Y, Width and Height are the field's or the monitor's bounds in desktop pixels; the
/// caret is a zero-width frame; Dpi is the monitor's.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdSecureAnswer
{
    public uint Magic;
    public uint Version;
    public uint Kind;
    public uint Flags;
    public int X;
    public int Y;
    public int Width;
    public int Height;
    public int CaretX;
    public int CaretY;
    public int CaretHeight;
    public uint Dpi;
}
