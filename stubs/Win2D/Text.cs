// Stand-in for Win2D (namespace Microsoft.Graphics.Canvas.Text), used where the real library can't be had:
// Win2D lays text out through DirectWrite on Windows only. Only the members ObdaRix.Presentation calls,
// with the real signatures; no text is laid out, a layout keeps the box it was given.
using Windows.Foundation;
using Windows.UI.Text;

namespace Microsoft.Graphics.Canvas.Text;

public enum CanvasWordWrapping
{
    NoWrap = 1,
}

public enum CanvasHorizontalAlignment
{
    Center = 2,
}

public enum CanvasVerticalAlignment
{
    Center = 2,
}

public sealed class CanvasTextFormat : IDisposable
{
    public string FontFamily { get; set; } = "";

    public float FontSize { get; set; }

    public FontWeight FontWeight { get; set; }

    public CanvasWordWrapping WordWrapping { get; set; }

    public void Dispose()
    {
    }
}

public sealed class CanvasTextLayout : IDisposable
{
    public CanvasTextLayout(ICanvasResourceCreator resourceCreator, string textString, CanvasTextFormat textFormat, float requestedWidth, float requestedHeight)
    {
        Device = resourceCreator.Device;
        LayoutBounds = new Rect(0, 0, requestedWidth, requestedHeight);
    }

    public CanvasDevice Device { get; }

    public Rect LayoutBounds { get; }

    public CanvasHorizontalAlignment HorizontalAlignment { get; set; }

    public CanvasVerticalAlignment VerticalAlignment { get; set; }

    public void Dispose()
    {
    }
}
