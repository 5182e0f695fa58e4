using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Recording.Native;

/// <summary>
/// PROPVARIANT, laid out as VARIANT is too: the type, three reserved words, then the value's union,
/// two pointers wide.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct PropVariant
{
    /// <summary>The VARTYPE, such as VT_UI4 (19), VT_I8 (20) or VT_LPWSTR (31).</summary>
    public ushort Type;
    private ushort reserved1, reserved2, reserved3;

    /// <summary>The first word of the value: a pointer, or the start of a number.</summary>
    public nint Value;
    private nint rest;

    /// <summary>A number of the given type, written as the union's first eight bytes.</summary>
    public PropVariant(ushort type, long value)
    {
        Type = type;
        Unsafe.As<nint, long>(ref Value) = value;
    }
}
