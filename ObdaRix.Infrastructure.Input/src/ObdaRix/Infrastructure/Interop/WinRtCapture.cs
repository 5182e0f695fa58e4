using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;
using WinRT;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>Owns a COM reference; disposes releases.</summary>
internal readonly struct Owned<T>(T value) : IDisposable where T : class
{ public T Value => value; public void Dispose() { (value as ComObject)?.FinalRelease(); } }
/// <summary>Activation by class id and wrapping of raw COM pointers.</summary>
internal static partial class ComObjects
{
    /// <summary>
    /// Combines the in-process server, in-process handler, local server and remote server contexts,
    /// so activation succeeds wherever the class is registered.
    /// </summary>
    private const uint AllContexts = 1 | 2 | 4 | 16;
    private static readonly StrategyBasedComWrappers Wrappers = new();

    [LibraryImport("ole32.dll")]
    private static partial int CoCreateInstance(in Guid classId, nint outer, uint context, in Guid interfaceId, out nint instance);

    /// <summary>Creates an object and wraps it.</summary>
    public static T Create<T>(in Guid classId) where T : class
    {
        // The interface requested is the GUID declared on T, so T must carry a Guid attribute that
        // matches its COM interface.
        nint raw;
        Marshal.ThrowExceptionForHR(CoCreateInstance(classId, 0, AllContexts, typeof(T).GUID, out raw));
        // Only the managed wrapper is returned; its reference is released when the wrapper is
        // collected, not at a known point.
        return Take<T>(raw).Value;
    }

    /// <summary>Wraps a pointer in its own wrapper and releases the caller's reference.</summary>
    public static Owned<T> Take<T>(nint instance) where T : class
    {
        // A null pointer yields a default Owned whose Value is null; disposing it does nothing.
        if (instance == 0) return default;
        // UniqueInstance gives a wrapper not shared with any cached one, so FinalRelease on it
        // cannot invalidate another holder's wrapper.
        var managed = (T)Wrappers.GetOrCreateObjectForComInstance(instance, CreateObjectFlags.UniqueInstance);
        // The wrapper holds its own reference, so the caller's reference is dropped here; callers
        // must not release the pointer again.
        Marshal.Release(instance);
        return new(managed);
    }
}

/// <summary>Direct3D device creation and capture items for monitors and windows.</summary>
internal static partial class Direct3DDevices
{
    private const int CreateForWindow = 3, CreateForMonitor = 4, HardwareDriver = 1;
    private const uint BgraSupport = 0x20, VideoSupport = 0x800, SdkVersion = 7;
    private static readonly Guid MultithreadId = new("9B7E4E00-342C-4106-A19F-4F2704F689F0");
    private static readonly Guid DxgiDeviceId = new("54ec77fa-1377-44e6-8c32-88fd5f44c84c");
    private static readonly Guid CaptureItemInteropId = new("3628E81B-3CAC-4C60-B7F4-23CE0E0C3356");
    private static readonly Guid CaptureItemId = new("79C3F95B-31F7-4EC2-A464-632EF5D30760");

    [LibraryImport("d3d11.dll")]
    private static unsafe partial int D3D11CreateDevice(nint adapter, int driverType, nint software, uint flags,
        nint levels, uint levelCount, uint sdkVersion, nint* device, int* level, nint* context);

    [LibraryImport("d3d11.dll")]
    private static unsafe partial int CreateDirect3D11DeviceFromDXGIDevice(nint dxgiDevice, nint* inspectable);

    /// <summary>A WinRT Direct3D device over a native Direct3D 11 device.</summary>
    public static unsafe IDirect3DDevice WinRtDevice(nint device)
    {
        var dxgi = Query(device, DxgiDeviceId);
        // FromAbi holds its own reference to the device, so the one returned by the create call is
        // released whatever the outcome.
        try { nint inspectable; Marshal.ThrowExceptionForHR(CreateDirect3D11DeviceFromDXGIDevice(dxgi, &inspectable)); try { return MarshalInterface<IDirect3DDevice>.FromAbi(inspectable); } finally { Marshal.Release(inspectable); } }
        finally { Marshal.Release(dxgi); }
    }

    public static GraphicsCaptureItem MonitorItem(nint monitor) => CaptureItem(monitor, CreateForMonitor);
    public static GraphicsCaptureItem WindowItem(nint window) => CaptureItem(window, CreateForWindow);
    /// <summary>
    /// The returned pointer carries a new reference that the caller must release.
    /// </summary>
    public static nint Query(nint unknown, Guid interfaceId) { Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, interfaceId, out var asked)); return asked; }
    /// <summary>A slot of an interface's method table, by index.</summary>
    public static unsafe nint Slot(nint self, int index) => ((nint*)*(nint*)self)[index];
}

/// <summary>A configuration's display, resolved from the target identity.</summary>
internal readonly record struct DisplayTarget(string GdiName, long Adapter, uint TargetId, string FriendlyName, string DevicePath);
