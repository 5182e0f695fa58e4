using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The Windows desktop's layout: where each monitor sits and changing it.</summary>
public interface IDesktopLayout : IMonitorBounds
{
    bool IsMirrored(MonitorOutput output);

    /// <summary>Extends the desktop onto the output; every attempt made is reported.</summary>
    bool Join(MonitorOutput output, out IReadOnlyList<DesktopAttempt> attempts);

    /// <summary>Resizes the source mode the output stands on; every attempt made is reported.</summary>
    bool Resize(MonitorOutput output, PixelSize size, out IReadOnlyList<DesktopAttempt> attempts);
}

/// <summary>How a desktop change was asked of Windows.</summary>
public enum DesktopChangeWay
{
    /// <summary>The changed paths supplied, Windows allowed to adjust them.</summary>
    AllowChanges,
    /// <summary>The changed paths supplied in virtual-mode-aware form and saved to the database.</summary>
    SaveToDatabase,
    /// <summary>Windows' own extend.</summary>
    Extend,
}

/// <summary>This PC's keyboard, mouse and touchpad, taken while a display is controlled.</summary>
public interface IDesktopInputCapture
{
    /// <summary>The pointer's position now, if it can be read.</summary>
    DesktopPoint? Pointer();

    /// <summary>Starts capturing for <paramref name="taker"/>; null when the capture could not start.</summary>
    CaptureOrigin? Start(IDesktopInputListener taker);

    void Stop();
}

public interface IDesktopInputListener
{
    void Captured(CapturedInput input);

    /// <summary>The workstation locked, which ends the capture.</summary>
    void Locked();
}

/// <summary>A link that carries input messages to a process that can post them.</summary>
public interface IInputLink
{
    /// <summary>False when the messages could not be written at once; they are then dropped.</summary>
    bool TrySend(ReadOnlySpan<byte> messages);
}

/// <summary>Moves and shows the windows of elevated processes.</summary>
public interface IElevatedWindowPlacer
{
    bool TrySetBounds(nint window, DesktopRect bounds);
    bool TryShow(nint window, bool maximise);
}
