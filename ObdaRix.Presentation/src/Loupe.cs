using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.Graphics.Imaging;

namespace ObdaRix.Presentation;

/// <summary>
/// The magnifier that follows the pointer during a snip. It copies a small square around the
/// pointer out of the screenshot taken to start the snip, and scales it up.
/// </summary>
internal sealed class Loupe : UserControl
{
    /// <summary>
    /// Side length of the sampled square in source pixels; odd, so one pixel sits exactly in the
    /// middle under the marker.
    /// </summary>
    private const int Pixels = 15;
    /// <summary>
    /// Each source pixel becomes a Zoom by Zoom block, so 15 pixels at 8 fill a 120 by 120 image.
    /// </summary>
    private const int Zoom = 8;
    private const int Side = Pixels * Zoom;
    private const double Offset = 16;

    private readonly SoftwareBitmapSource source = new();
    /// <summary>
    /// Reused for every frame, so a redraw allocates nothing; the bitmap made from it is what
    /// changes each time.
    /// </summary>
    private readonly byte[] magnified = new byte[Side * Side * 4];

    private bool isDrawing;
    private (StillPicture Picture, int X, int Y)? pending;

    public Loupe(Brush accent)
    {
        HorizontalAlignment = HorizontalAlignment.Left;
        VerticalAlignment = VerticalAlignment.Top;
        Visibility = Visibility.Collapsed;
        // Two more than the image to leave room for the one-pixel border on each side.
        Width = Height = Side + 2;
        IsHitTestVisible = false;

        Grid content = new();
        content.Children.Add(new Image { Source = source, Width = Side, Height = Side, Stretch = Stretch.Fill });

        content.Children.Add(new Rectangle
        {
            Width = Zoom,
            Height = Zoom,
            Stroke = accent,
            StrokeThickness = 1,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness((Pixels - 1) / 2 * Zoom, (Pixels - 1) / 2 * Zoom, 0, 0),
        });

        Content = new Border
        {
            BorderThickness = new Thickness(1),
            BorderBrush = new SolidColorBrush(Colors.White),
            CornerRadius = new CornerRadius(4),
            Child = content,
        };
    }

    public void Show(StillPicture picture, ScreenPoint point, double scale, ScreenSize screen)
    {
        // Near the edge of the screen the loupe swings to the other side of the pointer, so it
        // never walks off the surface it is covering.
        double x = point.X + Offset + Width <= screen.Width ? point.X + Offset : point.X - Offset - Width;
        double y = point.Y + Offset + Height <= screen.Height ? point.Y + Offset : point.Y - Offset - Height;
        // Clamped at zero because swinging left or up can still go negative when the screen is
        // narrower than the loupe plus offset.
        Margin = new Thickness(Math.Max(0, x), Math.Max(0, y), 0, 0);
        Visibility = Visibility.Visible;

        // Latest pointer event only. Several can arrive while one is still decoding, and drawing
        // each of them in turn would show a loupe that lags behind the pointer.
        pending = (picture, (int)(point.X * scale), (int)(point.Y * scale));
        if (!isDrawing) _ = DrawAsync();
    }

    private async Task DrawAsync()
    {
        isDrawing = true;
        // Runs until no newer position arrived during the await, so the last one queued is always
        // the one drawn.
        while (pending is (var picture, var centreX, var centreY))
        {
            pending = null;

            // A new one has to be made every time.
            using SoftwareBitmap frame = Pictures.Bitmap(Magnified(picture, centreX, centreY));

            await source.SetBitmapAsync(frame);
        }

        isDrawing = false;
    }

    private StillPicture Magnified(StillPicture picture, int centreX, int centreY)
    {
        int half = Pixels / 2;
        byte[] output = magnified;

        for (int row = 0; row < Side; row++)
        {
            // Integer division repeats each source row Zoom times; with half = 7, rows run from
            // centreY - 7 to centreY + 7.
            int from = centreY - half + (row / Zoom);
            for (int column = 0; column < Side; column++)
            {
                int source = centreX - half + (column / Zoom);
                int to = (row * Side + column) * 4;

                // Samples outside the screenshot are painted opaque black rather than read past
                // the buffer.
                if (source < 0 || from < 0 || source >= picture.Width || from >= picture.Height)
                {
                    output.AsSpan(to, 3).Clear();
                    output[to + 3] = 0xff;
                    continue;
                }

                // Four bytes per pixel, rows packed at picture.Width with no padding assumed.
                Buffer.BlockCopy(picture.Pixels, (from * picture.Width + source) * 4, output, to, 4);
            }
        }

        return new StillPicture(Side, Side, output);
    }
}
