using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Camera;

/// <summary>
/// Lists a display's camera as a Windows virtual camera (Windows 11): a Media Foundation software
/// camera served by the product's media source, for this session and this user. Disposing a
/// camera removes it; disposing the whole removes every camera still listed.
/// </summary>
public sealed partial class VirtualCameras : IVirtualCameras, IDisposable
{
    /// <summary>The CLSID of the media source that serves the displays' pictures.</summary>
    public const string SourceId = "{8E1C5F42-7B3A-4D69-A0C4-2F6B9D1E3A57}";

    private const int SoftwareCameraSource = 0, SessionLifetime = 0, CurrentUser = 0;

    // IMFVirtualCamera: IUnknown (3) and IMFAttributes (30) come first.
    private const int StartSlot = 36, RemoveSlot = 38, ShutdownSlot = 43;

    private readonly ILog log;
    private readonly Lock gate = new();
    private readonly List<VirtualCamera> listed = [];

    public VirtualCameras(ILog log) => this.log = log;

    /// <summary>Null when Windows refuses the camera, or has no virtual cameras.</summary>
    public IVirtualCamera Create(InstallationId display, string name, PixelSize largest, ICameraDemandListener listener)
    {
        nint camera;
        try
        {
            var result = MFCreateVirtualCamera(SoftwareCameraSource, SessionLifetime, CurrentUser, name, SourceId, 0, 0, out camera);
            if (result < 0)
            {
                log.Write(LogLevel.Warning, "camera", $"Windows refused the camera of {display} (0x{result:X8})");
                return null!;
            }
        }
        catch (Exception failure) when (failure is DllNotFoundException or EntryPointNotFoundException)
        {
            log.Write(LogLevel.Warning, "camera", "This Windows has no virtual cameras");
            return null!;
        }

        var started = Call(camera, StartSlot, 0);
        if (started < 0)
        {
            log.Write(LogLevel.Warning, "camera", $"The camera of {display} did not start (0x{started:X8})");
            Release(camera, remove: true);
            return null!;
        }

        var made = new VirtualCamera(this, camera);
        lock (gate) listed.Add(made);
        return made;
    }

    public void Dispose()
    {
        VirtualCamera[] left;
        lock (gate) left = [.. listed];
        foreach (var camera in left) camera.Dispose();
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

    private sealed class VirtualCamera(VirtualCameras owner, nint camera) : IVirtualCamera
    {
        private int disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref disposed, 1) != 0) return;
            Release(camera, remove: true);
            owner.Removed(this);
        }
    }
}
