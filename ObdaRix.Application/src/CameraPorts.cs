using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>A display's camera as Windows offers it to apps; disposing it removes the camera.</summary>
public interface IVirtualCamera : IDisposable
{
}

/// <summary>Whether an app on this computer wants the camera's picture, and in which format.</summary>
public interface ICameraDemandListener
{
    /// <summary>Null when no app takes the camera's picture any more.</summary>
    void DemandChanged(CameraDemand? demand);
}

/// <summary>A camera stream from a display.</summary>
public interface ICameraChannelListener : IMediaChannelListener
{
    /// <summary>The camera wants another picture to go on.</summary>
    void PictureNeeded();
}

/// <summary>Why a display's camera cannot be used.</summary>
public enum CameraUnavailableCause
{
    NoCamera,
    Unsupported,
    NotAllowed,
    Suspended,
    Failed,
    DisplayNeedsUpdate,
}
