using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>Where the use cases count what happened.</summary>
public interface IAnalyticsRecorder
{
    void Record(AnalyticsEvent analyticsEvent);
}

/// <summary>Opens a web address, a settings page or a folder with its handler.</summary>
public interface IAddressOpener
{
    /// <summary>False when Windows could not open it.</summary>
    bool Open(string address);
}

/// <summary>Starts the apps a workspace names.</summary>
public interface IAppLauncher
{
    bool Launch(SavedApp app);
}

/// <summary>This computer's hardware, as the smoothness share describes it.</summary>
public interface IComputerHardware
{
    /// <summary>The computer's model name.</summary>
    string Model();
}

/// <summary>Records an area of the screen to a file.</summary>
public interface IAreaRecorder
{
    /// <summary>The recording stopped by itself, with the reason.</summary>
    event Action<string>? Stopped;

    bool IsMicrophoneAllowed();
    Task StartAsync(RecordingRequest request, CancellationToken cancellation);
    void Pause();
    void Resume();
    Task<RecordingResult> StopAsync();
}

/// <summary>The capture shortcuts, registered with the system as one group.</summary>
public interface ICaptureHotKeys
{
    event Action<CaptureAction> Pressed;

    /// <summary>Registers every shortcut and returns how each one went.</summary>
    IReadOnlyDictionary<CaptureAction, HotKeyRegistration> Register(IReadOnlyDictionary<CaptureAction, CaptureShortcut> shortcuts);

    /// <summary>Drops every registered capture shortcut.</summary>
    void Unregister();
}

/// <summary>The window styles the capture and recording chrome need.</summary>
public interface IChromeWindows
{
    void ExcludeFromCaptures(nint window, bool excluded);
    void MakeFrameless(nint window, bool rounded);
    void KeepInactive(nint window);
    void PassClicksThrough(nint window);

    /// <summary>False when the system kept the keyboard with another window.</summary>
    bool BringToFront(nint window);
}

/// <summary>How registering one hot key went.</summary>
public enum HotKeyRegistration
{
    Succeeded,
    /// <summary>Another application registered the key first.</summary>
    Taken,
    Failed,
}
