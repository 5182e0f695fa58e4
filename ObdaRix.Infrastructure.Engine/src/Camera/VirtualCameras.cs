using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Camera;

/// <summary>
/// Lists a display's camera as a Windows virtual camera (Windows 11): a Media Foundation software
/// camera served by the product's media source, for this session and this user. Disposing a
/// camera removes it; disposing the whole removes every camera still listed. Windows' sensor
/// activity reports tell each camera's listener when apps on this PC start and stop taking its picture.
/// </summary>
public sealed partial class VirtualCameras : IVirtualCameras, IDisposable
{
    /// <summary>The CLSID of the media source that serves the displays' pictures.</summary>
    /// <remarks>A placeholder: replace it with the CLSID the real media source registers.</remarks>
    public const string SourceId = "{8E1C5F42-7B3A-4D69-A0C4-2F6B9D1E3A57}";

    /// <summary>MF_VERSION and MFSTARTUP_LITE: the activity monitor needs Media Foundation started.</summary>
    private const uint MediaFoundationVersion = 0x00020070, LiteStartup = 1;

    /// <summary>Windows' report names no format, so a demand asks for the ladder's rate.</summary>
    private static readonly FrameRate DemandRate = new(30);

    private const int SoftwareCameraSource = 0, SessionLifetime = 0, CurrentUser = 0, NameCapacity = 512;

    // IMFVirtualCamera: IUnknown (3) and IMFAttributes (30) come first.
    private const int StartSlot = 36, RemoveSlot = 38, ShutdownSlot = 43;

    private readonly ILog log;
    private readonly Lock gate = new();
    private readonly List<VirtualCamera> listed = [];
    private IMFSensorActivityMonitor? monitor;

    public VirtualCameras(ILog log) => this.log = log;

    /// <summary>Null when Windows refuses the camera, or has no virtual cameras.</summary>
    public IVirtualCamera? Create(InstallationId display, string name, PixelSize largest, ICameraDemandListener listener)
    {
        nint camera;
        try
        {
            var result = MFCreateVirtualCamera(SoftwareCameraSource, SessionLifetime, CurrentUser, name, SourceId, 0, 0, out camera);
            if (result < 0)
            {
                log.Write(LogLevel.Warning, "camera", $"Windows refused the camera of {display} (0x{result:X8})");
                return null;
            }
        }
        catch (Exception failure) when (failure is DllNotFoundException or EntryPointNotFoundException)
        {
            log.Write(LogLevel.Warning, "camera", "This Windows has no virtual cameras");
            return null;
        }

        var started = Call(camera, StartSlot, 0);
        if (started < 0)
        {
            log.Write(LogLevel.Warning, "camera", $"The camera of {display} did not start (0x{started:X8})");
            Release(camera, remove: true);
            return null;
        }

        var made = new VirtualCamera(this, camera, name, new CameraDemand(largest, DemandRate), listener);
        lock (gate) listed.Add(made);
        WatchActivity();
        return made;
    }

    public void Dispose()
    {
        VirtualCamera[] left;
        IMFSensorActivityMonitor? watching;
        lock (gate)
        {
            left = [.. listed];
            (watching, monitor) = (monitor, null);
        }
        // Stopped outside the lock: a report under way takes it.
        watching?.Stop();
        foreach (var camera in left) camera.Dispose();
    }

    /// <summary>Starts Windows' sensor activity monitor once, with the first camera listed.</summary>
    private void WatchActivity()
    {
        lock (gate)
        {
            if (monitor is not null) return;
            try
            {
                var result = MFStartup(MediaFoundationVersion, LiteStartup);
                if (result >= 0) result = MFCreateSensorActivityMonitor(new ActivityReports(this), out monitor);
                if (result >= 0) monitor!.Start();
                else log.Write(LogLevel.Warning, "camera", $"Windows does not report which apps use the cameras (0x{result:X8})");
            }
            catch (Exception failure) when (failure is COMException or DllNotFoundException or EntryPointNotFoundException)
            {
                monitor = null;
                log.Write(LogLevel.Warning, "camera", $"Windows does not report which apps use the cameras ({failure.Message})");
            }
        }
    }

    /// <summary>
    /// One report names every camera some process on this PC uses; a camera is in demand while a
    /// process streams from it, and a camera the report leaves out is in demand no more.
    /// </summary>
    private unsafe void Reported(IMFSensorActivitiesReport report)
    {
        var streamed = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var name = stackalloc char[NameCapacity];
        report.GetCount(out var count);
        for (var index = 0u; index < count; index++)
        {
            report.GetActivityReport(index, out var camera);
            camera.GetProcessCount(out var processes);
            var streaming = false;
            for (var process = 0u; process < processes && !streaming; process++)
            {
                camera.GetProcessActivity(process, out var activity);
                activity.GetStreamingState(out var state);
                streaming = state != 0;
            }
            if (streaming && camera.GetFriendlyName(name, NameCapacity, out var written) >= 0)
                streamed.Add(new string(name, 0, (int)Math.Min(written, NameCapacity)).TrimEnd('\0'));
        }

        VirtualCamera[] cameras;
        lock (gate) cameras = [.. listed];
        foreach (var camera in cameras) camera.Follow(streamed.Contains(camera.Name));
    }

    private static unsafe int Call(nint instance, int slot, nint argument) =>
        ((delegate* unmanaged[Stdcall]<nint, nint, int>)((nint*)*(nint*)instance)[slot])(instance, argument);

    private static unsafe void Release(nint camera, bool remove)
    {
        if (remove) ((delegate* unmanaged[Stdcall]<nint, int>)((nint*)*(nint*)camera)[RemoveSlot])(camera);
        ((delegate* unmanaged[Stdcall]<nint, int>)((nint*)*(nint*)camera)[ShutdownSlot])(camera);
        Marshal.Release(camera);
    }

    private void Removed(VirtualCamera camera)
    {
        lock (gate) listed.Remove(camera);
    }

    [LibraryImport("mfsensorgroup.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int MFCreateVirtualCamera(int type, int lifetime, int access, string friendlyName,
        string sourceId, nint categories, uint categoryCount, out nint virtualCamera);

    [LibraryImport("mfplat.dll")]
    private static partial int MFStartup(uint version, uint flags);

    [LibraryImport("mfsensorgroup.dll")]
    private static partial int MFCreateSensorActivityMonitor(IMFSensorActivitiesReportCallback callback, out IMFSensorActivityMonitor monitor);

    /// <summary>Hands each report Windows sends, on its own threads, to the cameras.</summary>
    [GeneratedComClass]
    private sealed partial class ActivityReports(VirtualCameras owner) : IMFSensorActivitiesReportCallback
    {
        public int OnActivitiesReport(IMFSensorActivitiesReport report)
        {
            try
            {
                owner.Reported(report);
                return 0;
            }
            catch (COMException failure)
            {
                owner.log.Write(LogLevel.Debug, "camera", $"A camera activity report could not be read (0x{failure.HResult:X8})");
                return failure.HResult;
            }
        }
    }

    private sealed class VirtualCamera(VirtualCameras owner, nint camera, string name, CameraDemand demand,
        ICameraDemandListener listener) : IVirtualCamera
    {
        private int disposed, inUse;

        public string Name => name;

        /// <summary>Tells the listener when apps start or stop taking this camera's picture.</summary>
        public void Follow(bool streamed)
        {
            if (Volatile.Read(ref disposed) == 0 && Interlocked.Exchange(ref inUse, streamed ? 1 : 0) != (streamed ? 1 : 0))
                listener.DemandChanged(streamed ? demand : null);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0) return;
            Release(camera, remove: true);
            owner.Removed(this);
        }
    }
}

[GeneratedComInterface, Guid("D0CEF145-B3F4-4340-A2E5-7A5080CA05CB")]
internal partial interface IMFSensorActivityMonitor
{
    void Start();
    void Stop();
}

[GeneratedComInterface, Guid("DE5072EE-DBE3-46DC-8A87-B6F631194751")]
internal partial interface IMFSensorActivitiesReportCallback
{
    [PreserveSig]
    int OnActivitiesReport(IMFSensorActivitiesReport report);
}

[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("683F7A5E-4A19-43CD-B1A9-DBF4AB3F7777")]
internal partial interface IMFSensorActivitiesReport
{
    void GetCount(out uint count);
    void GetActivityReport(uint index, out IMFSensorActivityReport report);
    void GetActivityReportByDeviceName(string symbolicName, out IMFSensorActivityReport report);
}

[GeneratedComInterface, Guid("3E8C4BE1-A8C2-4528-90DE-2851BDE5FEAD")]
internal unsafe partial interface IMFSensorActivityReport
{
    [PreserveSig]
    int GetFriendlyName(char* friendlyName, uint capacity, out uint written);
    [PreserveSig]
    int GetSymbolicLink(char* symbolicLink, uint capacity, out uint written);
    void GetProcessCount(out uint count);
    void GetProcessActivity(uint index, out IMFSensorProcessActivity activity);
}

[GeneratedComInterface, Guid("39DC7F4A-B141-4719-813C-A7F46162A2B8")]
internal partial interface IMFSensorProcessActivity
{
    void GetProcessId(out uint processId);
    void GetStreamingState(out int streaming);
    void GetStreamingMode(out int mode);
    void GetReportTime(out long fileTime);
}
