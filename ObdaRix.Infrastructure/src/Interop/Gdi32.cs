using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>Bitmaps and device contexts (wingdi.h), as gdi32 declares them.</summary>
internal static unsafe partial class Gdi32
{
    [LibraryImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool DeleteObject(nint gdiObject);

    /// <summary>The number of bytes written to the object; zero on failure.</summary>
    [LibraryImport("gdi32.dll")]
    public static partial int GetObjectW(nint gdiObject, int bufferSize, out BitmapObject bitmap);

    /// <summary>BitmapInfo is read as a BITMAPINFO; its header alone is enough for a 32-bit RGB bitmap.</summary>
    [LibraryImport("gdi32.dll", SetLastError = true)]
    public static partial nint CreateDIBSection(nint deviceContext, in BitmapHeader bitmapInfo, uint usage, out nint bits,
        nint section, uint offset);

    [LibraryImport("gdi32.dll")]
    public static partial nint CreateBitmap(int width, int height, uint planes, uint bitCount, void* bits);

    [LibraryImport("gdi32.dll")]
    public static partial nint CreateCompatibleDC(nint deviceContext);

    [LibraryImport("gdi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool DeleteDC(nint deviceContext);

    /// <summary>The number of scan lines copied; zero on failure.</summary>
    [LibraryImport("gdi32.dll")]
    public static partial int GetDIBits(nint deviceContext, nint bitmap, uint start, uint lines, void* bits,
        ref BitmapHeader bitmapInfo, uint usage);
}

/// <summary>BITMAPINFOHEADER: a negative Height lays the rows out top down.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BitmapHeader
{
    public uint Size;
    public int Width;
    public int Height;
    public ushort Planes;
    public ushort BitCount;
    public uint Compression;
    public uint SizeImage;
    public int XPelsPerMeter;
    public int YPelsPerMeter;
    public uint ClrUsed;
    public uint ClrImportant;
}

/// <summary>BITMAP, what GetObject gives for a bitmap handle.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct BitmapObject
{
    public int Type;
    public int Width;
    public int Height;
    public int WidthBytes;
    public ushort Planes;
    public ushort BitsPixel;
    public nint Bits;
}
