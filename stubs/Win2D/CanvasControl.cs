// Stand-in for Win2D (namespace Microsoft.Graphics.Canvas.UI.Xaml), used where the real library can't be
// had: its XAML control draws through Direct2D on Windows only. Only the members ObdaRix.Presentation
// calls, with the real signatures; the control keeps its settings and never raises Draw.
using Microsoft.UI.Xaml.Controls;
using Windows.Foundation;
using Windows.UI;

namespace Microsoft.Graphics.Canvas.UI.Xaml;

public sealed class CanvasDrawEventArgs
{
    public CanvasDrawEventArgs(CanvasDrawingSession drawingSession)
    {
        DrawingSession = drawingSession;
    }

    public CanvasDrawingSession DrawingSession { get; }
}

public sealed class CanvasControl : UserControl
{
    public bool UseSharedDevice { get; set; }

    public Color ClearColor { get; set; }

#pragma warning disable CS0067 // Never raised: no frame is drawn here.
    public event TypedEventHandler<CanvasControl, CanvasDrawEventArgs> Draw;
#pragma warning restore CS0067

    /// <summary>On Windows this asks for a Draw on the next frame; here no frame is ever drawn.</summary>
    public void Invalidate()
    {
    }
}
