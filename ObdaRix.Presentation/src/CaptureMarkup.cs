using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Security.Cryptography;
using Windows.System;

namespace ObdaRix.Presentation;

/// <summary>The canvas seen through the application's adapter, in the displayed picture's own pixels.</summary>
/// <remarks>
/// The application reports the crop in screen coordinates; the canvas draws from the picture element,
/// origin top left, so the covered desktop's corner is subtracted here and added back to whatever the
/// canvas reports.
/// </remarks>
internal sealed class CaptureMarkup(MarkupCanvas canvas, ScreenRect covered) : ICaptureMarkup
{
    public FrameworkElement Canvas => canvas;

    public FrameworkElement ToolColumn => canvas.ToolColumn;

    public event Action<PointerPoint>? PictureDragRequested
    {
        add => canvas.PictureDragRequested += value;
        remove => canvas.PictureDragRequested -= value;
    }

    /// <summary>
    /// The canvas works in picture pixels; shifting by the covered corner returns screen
    /// coordinates, e.g. a mark at 10,10 on a desktop starting at -1920,0 reports -1910,10.
    /// </summary>
    public MarkupSnapshot Snapshot => Moved(canvas.Snapshot, Origin);

    private Vector2 Origin => new((float)covered.X, (float)covered.Y);

    public void CropChanged(ScreenRect crop) => canvas.Crop = ToCanvas(crop, covered);

    public void CropSettled(ScreenRect from) => canvas.RegisterCropChange(ToCanvas(from, covered));

    /// <summary>
    /// Restoring subtracts the same corner that Snapshot added, so a snapshot round-trips to the
    /// same canvas positions.
    /// </summary>
    public void Restore(MarkupSnapshot snapshot) => canvas.Restore(Moved(snapshot, -Origin));

    public bool HandleKey(VirtualKey key, VirtualKeyModifiers modifiers) => canvas.HandleKey(key, modifiers);

    public async Task<StillPicture> FlattenAsync()
    {
        using SoftwareBitmap bitmap = await canvas.FlattenAsync();
        // Four bytes per pixel, so a 100 by 50 picture needs a 20000 byte buffer.
        var buffer = new Windows.Storage.Streams.Buffer((uint)(bitmap.PixelWidth * bitmap.PixelHeight * 4));
        bitmap.CopyToBuffer(buffer);
        CryptographicBuffer.CopyToByteArray(buffer, out var pixels);
        return new StillPicture(bitmap.PixelWidth, bitmap.PixelHeight, pixels);
    }

    public ScreenRect FromCanvas(Rect rect) => new(rect.X + covered.X, rect.Y + covered.Y, rect.Width, rect.Height);

    public static Rect ToCanvas(ScreenRect rect, ScreenRect covered) => new(
        rect.X - covered.X, rect.Y - covered.Y, rect.Width, rect.Height);

    /// <summary>
    /// Offsets the crop and every mark by the same delta; the snapshot passed in is left as it was.
    /// </summary>
    internal static MarkupSnapshot Moved(MarkupSnapshot snapshot, Vector2 delta)
    {
        RectangleF crop = snapshot.Crop;
        crop.Offset(delta.X, delta.Y);
        return new MarkupSnapshot(ImmutableCollectionsMarshal.AsImmutableArray(snapshot.Marks.Select(mark => mark.Moved(delta)).ToArray()), crop);
    }
}
