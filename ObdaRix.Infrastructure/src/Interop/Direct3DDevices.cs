/*
 * Bridges native Direct3D 11 pointers and window or monitor handles to the WinRT types used by
 * graphics capture. WinRtDevice queries a device for its DXGI interface, wraps the result as a
 * WinRT IDirect3DDevice and releases each raw pointer it took, even on failure; Query and Slot are
 * raw COM helpers.
 */
using System.Runtime.InteropServices;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX.Direct3D11;

namespace ObdaRix.Infrastructure.Interop;

internal static partial class Direct3DDevices
{
    private const int CreateForWindow = 3;

    private const int CreateForMonitor = 4;

    private const int HardwareDriver = 1;

    private const uint BgraSupport = 0x20;

    private const uint VideoSupport = 0x800;

    private const uint SdkVersion = 7;

    private static readonly Guid MultithreadId = new("9B7E4E00-342C-4106-A19F-4F2704F689F0");

    private static readonly Guid DxgiDeviceId = new("54ec77fa-1377-44e6-8c32-88fd5f44c84c");

    private static readonly Guid CaptureItemInteropId = new("3628E81B-3CAC-4C60-B7F4-23CE0E0C3356");

    private static readonly Guid CaptureItemId = new("79C3F95B-31F7-4EC2-A464-632EF5D30760");

    [LibraryImport("d3d11.dll")]
    private static unsafe partial int D3D11CreateDevice(
        nint adapter,
        int driverType,
        nint software,
        uint flags,
        nint levels,
        uint levelCount,
        uint sdkVersion,
        nint* device,
        int* level,
        nint* context);

    [LibraryImport("d3d11.dll")]
    private static unsafe partial int CreateDirect3D11DeviceFromDXGIDevice(
        nint dxgiDevice,
        nint* inspectable);

    public static unsafe IDirect3DDevice WinRtDevice(nint device)
    {
        var dxgi = Query(device, DxgiDeviceId);
        try
        {
            nint inspectable;
            Marshal.ThrowExceptionForHR(CreateDirect3D11DeviceFromDXGIDevice(dxgi, &inspectable));
            try
            {
                return WinRT.MarshalInterface<IDirect3DDevice>.FromAbi(inspectable);
            }
            finally
            {
                // The reference returned by CreateDirect3D11DeviceFromDXGIDevice belongs to this
                // method and is released here whether or not FromAbi succeeds.
                Marshal.Release(inspectable);
            }
        }
        finally
        {
            Marshal.Release(dxgi);
        }
    }

    public static GraphicsCaptureItem MonitorItem(nint monitor) => CaptureItem(monitor, CreateForMonitor);

    public static GraphicsCaptureItem WindowItem(nint window) => CaptureItem(window, CreateForWindow);

    public static nint Query(nint unknown, Guid interfaceId)
    {
        // QueryInterface adds a reference on success, so the caller owns the returned pointer and
        // must release it; a failing HRESULT throws instead.
        Marshal.ThrowExceptionForHR(Marshal.QueryInterface(unknown, in interfaceId, out var instance));
        return instance;
    }

    /// <summary>
    /// A COM object's first pointer-sized word points to its vtable, so index 0 is QueryInterface,
    /// 1 AddRef and 2 Release.
    /// </summary>
    public static unsafe nint Slot(nint self, int index) => ((nint*)(*(nint*)self))[index];
}
