using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Screenshots.Native;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>
/// The mouse pointer, for the picker's crosshair and the still's overlay.
/// </summary>
/// <remarks>
/// <para>
/// The position comes from <see cref="WindowApi.Cursor"/>, in desktop pixels.
/// </para>
/// </remarks>
public sealed class PointerCursors : IPointerCursors
{
    private const uint RgbColours = 0;

    public DesktopPoint? Position()
    {
        return WindowApi.Cursor();
    }

    public void ShowCrosshair()
    {
        _ = User32.SetCursor(User32.LoadCursor(0, User32.IdcCross));
    }

    public unsafe int Side()
    {
        // The system cursor width is used when the arrow cursor's bitmaps cannot be inspected.
        var fallback = User32.GetSystemMetrics(User32.SmCxCursor);

        if (!User32.GetIconInfo(User32.LoadCursor(0, User32.IdcArrow), out var icon))
        {
            return fallback;
        }

        // Colour is zero for monochrome cursors, whose mask holds both halves stacked.
        var band = icon.Colour != nint.Zero ? icon.Colour : icon.Mask;

        var width = Gdi32.GetObjectW(
            band,
            sizeof(BitmapObject),
            out var bitmap
        ) != 0
            ? bitmap.Width
            : fallback;

        // GetIconInfo hands over copies of both bitmaps, which the caller must delete; deleting a
        // zero colour handle does nothing.
        _ = Gdi32.DeleteObject(icon.Colour);
        _ = Gdi32.DeleteObject(icon.Mask);

        return width;
    }

    public unsafe nint Create(byte[] pixels, int side, int hotX, int hotY)
    {
        // For a 32-pixel side this requires exactly 4096 bytes.
        if (side <= 0 || pixels.Length != side * side * 4)
        {
            throw new ArgumentException(
                "A cursor's pixels are its side squared, four bytes each.",
                nameof(pixels)
            );
        }

        var header = new BitmapHeader
        {
            Size = (uint)sizeof(BitmapHeader),
            Width = side,

            // Negative height: rows top down, which is how `pixels` is laid out.
            Height = -side,
            Planes = 1,
            BitCount = 32,
            Compression = 0,
        };

        var colour = Gdi32.CreateDIBSection(
            0,
            in header,
            RgbColours,
            out var bits,
            0,
            0
        );

        // 1bpp monochrome, each row padded to a 16-bit boundary: an all-clear mask, so the
        // colour band's alpha is the whole cursor shape.
        var rows = ((side + 15) / 16) * 2;

        var mask = new byte[rows * side];

        nint monochrome;

        fixed (byte* maskBits = mask)
        {
            monochrome = Gdi32.CreateBitmap(
                side,
                side,
                1,
                1,
                maskBits
            );
        }

        try
        {
            // Either bitmap failing to create yields zero, and the finally block still deletes
            // whichever one was made.
            if (colour == 0 || monochrome == 0)
            {
                return 0;
            }

            // Copies the top-down BGRA rows into the colour band.
            pixels.CopyTo(new Span<byte>((void*)bits, pixels.Length));

            var info = new IconInfo
            {
                IsIcon = 0,

                HotX = (uint)hotX,
                HotY = (uint)hotY,

                Mask = monochrome,
                Colour = colour,
            };

            // CreateIconIndirect copies both bitmaps, so they are deleted below; the caller owns
            // the returned cursor and frees it with Destroy.
            return User32.CreateIconIndirect(in info);
        }
        finally
        {
            _ = Gdi32.DeleteObject(colour);
            _ = Gdi32.DeleteObject(monochrome);
        }
    }

    public void Destroy(nint cursor)
    {
        _ = User32.DestroyIcon(cursor);
    }
}
