/*
 * Crops raw four-byte-per-pixel BGRA buffers and turns a StillPicture into a WinUI image source, a
 * PNG stream or clipboard content. Bitmap wraps the pixels for SourceAsync, and PngAsync encodes
 * them for PackageAsync, which CopyAsync hands to the clipboard. CopyText and CopyAsync both go
 * through Put, which reports clipboard-range failures as false and lets any other exception
 * propagate.
 */
using Microsoft.UI.Xaml.Media.Imaging;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.ApplicationModel.DataTransfer;
using Windows.Graphics.Imaging;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;
using Buffer = System.Buffer;

namespace ObdaRix.Presentation;

// Native-only pixel and clipboard work, kept away from the domain.

internal static class Pictures
{
    public static StillPicture Crop(StillPicture picture, ScreenRect covered, ScreenRect area, double scale)
    {
        // Offsets of area inside covered are in screen units and are scaled to pixels, then
        // clamped so the copy stays inside the picture; with covered.X 100, area.X 150 and scale
        // 1.5, left is 75.
        var left = Math.Clamp((int)Math.Round((area.X - covered.X) * scale), 0, picture.Width);
        var top = Math.Clamp((int)Math.Round((area.Y - covered.Y) * scale), 0, picture.Height);
        // Width is clamped against what remains to the right of left, so an area that runs past
        // the edge is cut short, and a zero width or height yields an empty picture.
        var width = Math.Clamp((int)Math.Round(area.Width * scale), 0, picture.Width - left);
        var height = Math.Clamp((int)Math.Round(area.Height * scale), 0, picture.Height - top);
        var pixels = new byte[width * height * 4];
        for (var row = 0; row < height; row++)
        {
            // Each row copies width*4 bytes, starting from that row's offset in the source, where
            // rows are picture.Width*4 bytes long.
            Buffer.BlockCopy(picture.Pixels, ((top + row) * picture.Width + left) * 4,
                pixels, row * width * 4, width * 4);
        }
        return new StillPicture(width, height, pixels);
    }

    public static SoftwareBitmap Bitmap(StillPicture picture) =>
        SoftwareBitmap.CreateCopyFromBuffer(
            CryptographicBuffer.CreateFromByteArray(picture.Pixels),
            BitmapPixelFormat.Bgra8,
            picture.Width, picture.Height,
            BitmapAlphaMode.Premultiplied);

    public static async Task<SoftwareBitmapSource> SourceAsync(StillPicture picture)
    {
        var source = new SoftwareBitmapSource();
        var bitmap = Bitmap(picture);
        try
        {
            // The bitmap is disposed in finally once SetBitmapAsync has finished, whether it
            // succeeded or threw.
            await source.SetBitmapAsync(bitmap);
            return source;
        }
        finally
        {
            bitmap.Dispose();
        }
    }

    public static async Task<InMemoryRandomAccessStream> PngAsync(StillPicture picture)
    {
        var stream = new InMemoryRandomAccessStream();
        var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, stream);
        // The pixels are written as premultiplied BGRA at 96 DPI, matching the format Bitmap uses.
        encoder.SetPixelData(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied,
            (uint)picture.Width, (uint)picture.Height, 96, 96, picture.Pixels);
        await encoder.FlushAsync();
        // After flushing, the stream position sits at the end of the PNG data, so it is rewound
        // for readers.
        stream.Seek(0);
        return stream;
    }

    public static async Task<DataPackage> PackageAsync(StillPicture picture)
    {
        // The same PNG stream is offered both as the standard bitmap format and under the named
        // "PNG" format.
        var reference = RandomAccessStreamReference.CreateFromStream(await PngAsync(picture));
        var package = new DataPackage { RequestedOperation = DataPackageOperation.Copy };
        package.SetBitmap(reference);
        package.SetData("PNG", reference);
        return package;
    }

    public static async Task<bool> CopyAsync(StillPicture picture) =>
        Put(await PackageAsync(picture));

    public static bool CopyText(string text)
    {
        var package = new DataPackage();
        package.SetText(text);
        return Put(package);
    }

    // Clipboard errors occupy the range 0x800401D0 to 0x800401DF.
    public static bool IsClipboardFailure(Exception error)
    {
        // Failure HRESULTs are negative as int, so they are reinterpreted as uint before the range
        // comparison.
        var code = unchecked((uint)error.HResult);
        return code >= 0x800401D0 && code <= 0x800401DF;
    }

    private static bool Put(DataPackage package)
    {
        try
        {
            Clipboard.SetContent(package);
            // Flush keeps the content on the clipboard after the application exits.
            Clipboard.Flush();
            return true;
        }
        catch (Exception error) when (IsClipboardFailure(error))
        {
            // Any exception outside the clipboard range is not caught and reaches the caller.
            return false;
        }
    }
}
