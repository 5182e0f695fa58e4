using Windows.Graphics;

namespace ObdaRix.Presentation;

public sealed partial class CaptureCoordinator
{
    /// <summary>Whether an area is remembered for a repeat.</summary>
    public bool HasLastArea => lastArea is not null;

    /// <summary>
    /// Ends the capture and leaves its picture, markup burned in, in a window of its own where the
    /// crop was on the screen.
    /// </summary>
    private async Task PinAsync(CaptureSession capture)
    {
        var flattened = await capture.FlattenAsync();
        var pinned = capture.Pinned();
        var place = capture.Screen.Pixels(capture.Crop);
        End(capture);
        pins.Add(new PinWindow(text, flattened, pinned, new RectInt32(place.X, place.Y, place.Width, place.Height),
            feature.MakeFrameless, feature.Cursors.Position, Reopen, CopyPin, Forget));
    }
}
