using ObdaRix.Wire;

namespace ObdaRix.Application;

internal sealed partial class CameraRoute
{
    /// <summary>
    /// The format the display's camera is asked for: what the camera's user demands, and before any
    /// demand the largest size the display reported at the ladder's rate.
    /// </summary>
    public CameraFormatRequest Format => Demand is { } wanted
        ? new CameraFormatRequest(wanted.Size.Width, wanted.Size.Height, wanted.FrameRate.FramesPerSecond)
        : new CameraFormatRequest(Largest.Width, Largest.Height, LadderRate.FramesPerSecond);
}
