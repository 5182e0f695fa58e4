using System.Runtime.InteropServices;
using Windows.Graphics.Capture;

namespace ObdaRix.Infrastructure.Interop;

internal static partial class Direct3DDevices
{
    /// <summary>
    /// A hardware Direct3D 11 device that takes BGRA surfaces and video work, and its immediate
    /// context; both references are the caller's to release. The device is made
    /// multithread-protected, since capture, conversion and encoding reach it from threads of their own.
    /// </summary>
    public static unsafe (nint Device, nint Context) CreateDevice()
    {
        nint device, context;
        int level;
        Marshal.ThrowExceptionForHR(D3D11CreateDevice(0, HardwareDriver, 0, BgraSupport | VideoSupport, 0, 0, SdkVersion,
            &device, &level, &context));
        nint multithread = 0;
        try
        {
            multithread = Query(device, MultithreadId);
            // ID3D10Multithread::SetMultithreadProtected, after IUnknown's three methods, Enter and Leave.
            _ = ((delegate* unmanaged[Stdcall]<nint, int, int>)Slot(multithread, 5))(multithread, 1);
        }
        catch
        {
            Marshal.Release(context);
            Marshal.Release(device);
            throw;
        }
        finally
        {
            if (multithread != 0)
            {
                Marshal.Release(multithread);
            }
        }

        return (device, context);
    }

    /// <summary>
    /// A capture item through IGraphicsCaptureItemInterop, whose CreateForWindow and CreateForMonitor
    /// are the given slot. The returned item holds its own reference.
    /// </summary>
    private static unsafe GraphicsCaptureItem CaptureItem(nint handle, int slot)
    {
        using var factory = WinRT.ActivationFactory.Get("Windows.Graphics.Capture.GraphicsCaptureItem", CaptureItemInteropId);
        nint interop = factory.ThisPtr;
        Guid itemId = CaptureItemId;
        nint item;
        Marshal.ThrowExceptionForHR(((delegate* unmanaged[Stdcall]<nint, nint, Guid*, nint*, int>)Slot(interop, slot))(
            interop, handle, &itemId, &item));
        try
        {
            return GraphicsCaptureItem.FromAbi(item);
        }
        finally
        {
            Marshal.Release(item);
        }
    }
}
