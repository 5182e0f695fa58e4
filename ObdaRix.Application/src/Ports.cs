/*
 * Defines the ports the application layer uses to reach the operating system and the connection
 * engine; the interfaces fix only the shapes that callers and implementations share. Engine
 * handles move one way: an Open or Start call returns a nullable EngineMedia, EngineFiles or
 * EngineStream for an EngineSession, and later calls, including Close or Stop, take that handle
 * back. File sync roots move the other way: IFileSyncRoots.Connect takes an IFileSyncRootListener,
 * whose callbacks receive per-display request objects that all share ISyncRootRequest.Fail.
 * Several watchers take a callback or listener and return an IDisposable for that watch.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ObdaRix.Domain;

namespace ObdaRix.Application;

public interface IErrorSound
{
    void Play();
}

public interface IEscapeKey
{
    /// <summary>
    /// The pressed callback is passed in directly rather than through an event, and the returned
    /// IDisposable is the caller's only handle on this watch.
    /// </summary>
    IDisposable Watch(Action pressed);
}

/// <summary>
/// Offset and Length give a range within a file of FileSize bytes. Write takes an absolute offset
/// and reports its outcome as a bool. Besides Finish, the request can also be answered through the
/// inherited Fail(SyncRootFailure).
/// </summary>
public interface IFileFetch : ISyncRootRequest
{
    FileLocation File { get; }
    ulong Offset { get; }
    ulong Length { get; }
    ulong FileSize { get; }
    bool Write(ulong offset, ReadOnlySpan<byte> bytes);
    void Finish();
}

/// <summary>
/// Each callback pairs the request object with the InstallationId of its display, so one
/// implementation can tell apart requests for different displays.
/// </summary>
public interface IFileSyncRootListener
{
    void List(InstallationId display, IFolderListing listing);
    void Fetch(InstallationId display, IFileFetch fetch);
    void CancelFetch(InstallationId display, IFileFetch fetch);
    void Change(InstallationId display, IItemChange change);
    void Upload(InstallationId display, IFileUpload upload);
    void CancelUpload(InstallationId display, IFileUpload upload);
}

public interface IFileSyncRoots
{
    IReadOnlyList<FileSyncRootEntry> Registered();
    bool Connect(InstallationId display, string name, IFileSyncRootListener listener);
    void Remove(InstallationId display);
    void ShowRoots(InstallationId display, IReadOnlyList<FileRootFolder> roots);
    /// <summary>
    /// Turns a root index plus a list of path segments into a FileLocation for the given display.
    /// </summary>
    FileLocation ShownFolder(InstallationId display, uint root, IReadOnlyList<string> path);
    IReadOnlyList<FileLocation> ShownFolders(InstallationId display);
    void Refresh(InstallationId display, FileLocation folder, IReadOnlyList<FileEntry> entries);
    void LookAgain(InstallationId display);
    /// <summary>
    /// The result is a nullable ulong, so "no size" comes back as null, distinct from a size of 0.
    /// </summary>
    Task<ulong?> LocalSize(InstallationId display, FileLocation folder);
    Task<bool> Reveal(InstallationId display);
}

/// <summary>
/// Replaces is nullable, so an upload may or may not name an existing item. Read fills the given
/// span starting at an absolute offset. Complete receives both the resulting FileEntry and a name.
/// </summary>
public interface IFileUpload : ISyncRootRequest
{
    FileLocation Parent { get; }
    string Name { get; }
    bool IsFolder { get; }
    ulong Size { get; }
    DateTimeOffset Modified { get; }
    ulong? Replaces { get; }
    int Read(ulong offset, Span<byte> into);
    bool Complete(FileEntry item, string name);
}

/// <summary>
/// Inherits Closed from IMediaChannelListener, so a files listener also gets the close callback.
/// The display passed to Opened is nullable and may be absent.
/// </summary>
public interface IFilesChannelListener : IMediaChannelListener
{
    void Opened(InstallationId? display, ConnectionIdentity identity);
    void Received(ushort kind, byte[] body);
    void Content(uint request, ulong offset, byte[] chunk);
}

public interface IFilesChannels
{
    EngineFiles? Open(EngineSession session, FilesDial dial, IFilesChannelListener listener);
    /// <summary>
    /// Both send methods return a FilesSendResult, so each send's outcome comes back as a value the
    /// caller has to inspect.
    /// </summary>
    FilesSendResult Send(EngineFiles files, ushort kind, ReadOnlySpan<byte> body);
    FilesSendResult SendContent(EngineFiles files, uint request, ulong offset, ReadOnlySpan<byte> chunk);
    void Close(EngineFiles files);
    /// <summary>
    /// Unlike the other members, this takes no EngineSession or EngineFiles argument; it works only
    /// from the seed bytes.
    /// </summary>
    ConnectionIdentity IdentityKey(ReadOnlySpan<byte> seed);
}

public interface IFolderListing : ISyncRootRequest
{
    FileLocation Folder { get; }
    void Complete(IReadOnlyList<FileEntry> entries);
}

public interface IForegroundWindows
{
    /// <summary>
    /// Focused and Read both return a window and also fill the out WindowRefusal, whose members
    /// name the refusal cases.
    /// </summary>
    ForegroundWindow Focused(out WindowRefusal refusal);
    nint MenuTarget();
    ForegroundWindow Read(nint window, out WindowRefusal refusal);
    /// <summary>
    /// SetFrame and Restore return a nullable DesktopRect, while Maximise returns only a bool.
    /// </summary>
    DesktopRect? SetFrame(nint window, DesktopRect frame);
    DesktopRect? Restore(nint window);
    bool Maximise(nint window);
}

public interface IHostService
{
    HostServiceState State { get; }
    bool Start();
}

public interface IInputPoster
{
    TimeSpan DoubleClickTime { get; }
    void Pointer(InstallationId display, PointerUpdate update);
    void Wheel(InstallationId display, WheelDelta delta);
    void Pen(InstallationId display, PenUpdate update);
    void Touch(InstallationId display, IReadOnlyList<TouchContact> contacts);
}

public interface IItemChange : ISyncRootRequest
{
    FileLocation Item { get; }
    FileLocation NewParent { get; }
    string NewName { get; }
    void Complete();
}

public interface IKeyInjector
{
    KeyRepeatSchedule RepeatSchedule();
    bool IsCapsLockOn();
    /// <summary>
    /// Press and Release each act on one ScanCode, while Type takes a whole string.
    /// </summary>
    void Press(ScanCode key);
    void Release(ScanCode key);
    void Type(string text);
}

public interface IKnownDisplays
{
    IReadOnlyList<KnownDisplay> Load();
    void Save(KnownDisplay display);
    void Forget(InstallationId display);
}

public interface ILinkFacts
{
    /// <summary>
    /// Current gives a snapshot on demand; Watch passes later snapshots to
    /// ILinkFactsListener.LinksChanged.
    /// </summary>
    LinkFactsSnapshot Current { get; }
    IDisposable Watch(ILinkFactsListener listener);
}

public interface ILinkFactsListener
{
    void LinksChanged(LinkFactsSnapshot facts);
}

public interface ILog
{
    void Write(LogLevel level, string category, string message);
}

public interface IMediaChannelListener
{
    void Closed(ConnectionClose close);
}

public interface IMediaChannels
{
    /// <summary>
    /// Returns a nullable EngineMedia; ReadStatistics, SetSoundLevel, SetCameraClockOffset and
    /// Close all take that handle.
    /// </summary>
    EngineMedia? Open(EngineSession session, MediaChannel channel, InstallationId display, IMediaChannelListener listener);
    MediaStatistics ReadStatistics(EngineMedia media);
    void SetSoundLevel(EngineMedia media, SoundLevel level);
    /// <summary>
    /// The offset is a signed long, so it can be negative in either direction between the two
    /// clocks.
    /// </summary>
    void SetCameraClockOffset(EngineMedia media, long displayToComputerNanoseconds);
    void Close(EngineMedia media);
}

public interface IMicrophoneList
{
    event Action Changed;
    IReadOnlyList<MicrophoneSource> Sources();
}

public interface IMonitorAreas
{
    IReadOnlyList<MonitorArea> Read();
}

public interface IMonitorBounds
{
    MonitorBounds? Bounds(MonitorOutput output);
}

public interface IOutputVolume
{
    /// <summary>
    /// Read returns a nullable reading, and the listener's Changed also receives a nullable one, so
    /// both paths must handle null.
    /// </summary>
    VolumeReading? Read();
    bool Write(VolumeState state);
    IDisposable Watch(IOutputVolumeListener listener);
}

public interface IOutputVolumeListener
{
    void Changed(VolumeReading? reading);
}

public interface IPictureStreams
{
    /// <summary>
    /// An out parameter is always assigned, so the caller can read sessionClosed whether or not a
    /// stream is returned.
    /// </summary>
    EngineStream? Start(EngineSession session, StreamConfig config, out bool sessionClosed);
    bool Reconfigure(EngineStream stream, StreamConfig config);
    void RequestPicture(EngineStream stream);
    /// <summary>
    /// Identifies received tiles by a generation number together with a sequence number.
    /// </summary>
    void TilesReceived(EngineStream stream, uint generation, ulong sequence);
    void WithdrawTiles(EngineStream stream);
    void Hold(EngineStream stream, bool held);
    StreamStatistics ReadStatistics(EngineStream stream);
    void Stop(EngineStream stream);
}

public interface IPictureWriter
{
    ScreenshotFolders Folders { get; }
    bool FolderExists(string folder);
    /// <summary>
    /// WriteNewAsync takes a folder and a base name and returns a string. WriteAsync takes a full
    /// path and returns nothing.
    /// </summary>
    Task<string> WriteNewAsync(StillPicture picture, double scale, string folder, string baseName);
    Task WriteAsync(StillPicture picture, double scale, string path);
}

public interface IPointerCursors
{
    DesktopPoint? Position();
    void ShowCrosshair();
    int Side();
    /// <summary>
    /// Builds a native cursor handle from raw pixels, a side length and a hot-spot position;
    /// Destroy takes such a handle back.
    /// </summary>
    nint Create(byte[] pixels, int side, int hotX, int hotY);
    void Destroy(nint cursor);
}

public interface IProcessUsage
{
    ProcessUsage Read();
}

public interface IRecordingExporter
{
    /// <summary>
    /// Both exports accept a CancellationToken; only the GIF export also reports progress through
    /// IProgress&lt;double&gt;.
    /// </summary>
    Task ExportGifAsync(string source, ClipRange range, string destination, IProgress<double> progress, CancellationToken cancellation);
    Task TrimAsync(string source, ClipRange range, string destination, CancellationToken cancellation);
}

public interface IRecordingFiles
{
    string Scratch(string name);
    bool FolderExists(string folder);
    /// <summary>
    /// Takes a folder, a base name and an extension and returns a path as a string.
    /// </summary>
    string FreePath(string folder, string baseName, string @extension);
    void Move(string source, string destination);
    void Copy(string source, string destination);
    void Delete(string @file);
    void Clear();
}

public interface IRestartSignal
{
    bool IsRestarting();
}

public interface IScreenFreezer
{
    IReadOnlyList<ScreenEntry> Screens();
    Task<FrozenDesktop> FreezeAsync();
    void KeepOutOfStills(nint window);
}

public interface IScreenWaker
{
    void LightScreens();
}

public interface ISecureStore
{
    /// <summary>
    /// Returns a SecureRead rather than raw bytes; SecureReadStatus separates Found, Absent and
    /// Unreadable.
    /// </summary>
    SecureRead Read(string name);
    bool Write(string name, ReadOnlySpan<byte> value);
    void Delete(string name);
}

public interface ISettingsStore
{
    /// <summary>
    /// SettingKey&lt;T&gt; fixes the value type of each read and write. Remove takes a predicate
    /// over strings, so one call can drop every entry it matches.
    /// </summary>
    T Read<T>(SettingKey<T> key);
    void Write<T>(SettingKey<T> key, T value);
    void Remove(Func<string, bool> covers);
}

public interface ISignInScreenSetting
{
    event Action SignInScreenChanged;
    bool ShowsSignInScreen { get; }
    bool IsHostUnavailable { get; }
    void SetShowsSignInScreen(bool isOn);
    void CheckHost();
}

public interface ISmoothnessSharing
{
    Task<SmoothnessShareFailure?> ShareAsync(SharedSmoothnessResult result, CancellationToken cancellation);
}

public interface ISpeedTestSender
{
    /// <summary>
    /// Start reports its outcome as a bool. Cancel names the session together with an int test
    /// number.
    /// </summary>
    bool Start(EngineSession session, SpeedTestPlan plan);
    void Cancel(EngineSession session, int test);
}

public interface ISyncRootRequest
{
    void Fail(SyncRootFailure failure);
}

public interface ITextFocusListener
{
    void FocusChanged();
}

public interface ITextFocusWatch
{
    Task<FocusedTextField> Read();
    IDisposable Watch(ITextFocusListener listener);
}

public interface ITextRecognizer
{
    Task<string> RecognizeAsync(StillPicture picture);
}

public interface IUpdater
{
    event Action<UpdateStatus, string> CheckEnded;
    void CheckNow();
    void InstallNow();
}

public interface IVirtualCameras
{
    /// <summary>Null when Windows refuses the camera.</summary>
    IVirtualCamera? Create(InstallationId display, string name, PixelSize largest, ICameraDemandListener listener);
}

public interface IVirtualMonitors
{
    /// <summary>
    /// Returns the monitor and also reports an int error through the out parameter.
    /// </summary>
    VirtualMonitor Add(MonitorRequest request, out int error);
    bool Prefer(VirtualMonitorId monitor, MonitorMode mode);
    void Remove(VirtualMonitorId monitor);
    int? Connector(InstallationId display);
    void ForgetConnector(InstallationId display);
    IReadOnlyList<VirtualMonitor> Current { get; }
    GpuAdapter? RenderAdapter { get; }
    bool RenderOn(GpuAdapter adapter);
    /// <summary>
    /// MonitorsLost carries no arguments, so listeners must re-read Current to learn what remains.
    /// </summary>
    event Action MonitorsLost;
}

public interface IWakePacketSender
{
    int Send(byte[] datagram, int port);
}

public interface IWifiProfiles
{
    bool IsSharedWithAllUsers(LinkInterfaceId wifi);
}

public interface IWindowHotKeys
{
    event Action<WindowShortcutRow, ShortcutKey> Pressed;
    /// <summary>
    /// Registers a whole row of keys in one call and returns a HotKeyRegistration for each
    /// ShortcutKey.
    /// </summary>
    IReadOnlyDictionary<ShortcutKey, HotKeyRegistration> Register(WindowShortcutRow row, ShortcutModifiers modifiers, IReadOnlyCollection<ShortcutKey> keys);
    void Unregister(WindowShortcutRow row);
}

public interface IWorkspaceWindows
{
    IReadOnlyList<OpenWindow> Read();
    IReadOnlyList<WorkspaceScreen> Screens();
    /// <summary>
    /// Takes a normal frame plus a separate maximised flag, and returns a bool.
    /// </summary>
    bool Place(nint window, DesktopRect normalFrame, bool maximised);
    void Raise(nint window);
    bool Focus(nint window);
    void MoveToCurrentDesktop(nint ownWindow);
}
