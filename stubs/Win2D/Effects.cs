// Stand-in for Win2D (namespace Microsoft.Graphics.Canvas.Effects), used where the real library can't be
// had: Win2D's effects run on Direct2D on Windows only. Only the members ObdaRix.Presentation calls, with
// the real signatures; an effect keeps its settings and renders nothing.
using Windows.Graphics.Effects;

namespace Microsoft.Graphics.Canvas.Effects;

public enum BlendEffectMode
{
    Multiply = 0,
}

public sealed class BlendEffect : ICanvasImage
{
    public BlendEffectMode Mode { get; set; }

    public IGraphicsEffectSource Background { get; set; }

    public IGraphicsEffectSource Foreground { get; set; }

    public void Dispose()
    {
    }
}
