using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Graphics.Capture;
using Windows.Graphics.DirectX;
using Windows.Graphics.DirectX.Direct3D11;
using Windows.Graphics.Imaging;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>
/// Grabs one monitor's frame through <see cref="GraphicsCaptureItem"/> on a shared Direct3D
/// device.
/// </summary>
/// <remarks>
/// <para>
/// When Windows reports the device as removed or reset, the device is replaced once and the
/// grab is retried on the new one.
/// </para>
/// <para>
/// Borderless capture is requested once for the process, behind a <see cref="Lazy{T}"/> that
/// stores the first task, so grabs racing at startup share that one request.
/// </para>
/// </remarks>
internal sealed class MonitorGrab : IDisposable
{
    // HRESULT forms of DXGI_ERROR_DEVICE_REMOVED and DXGI_ERROR_DEVICE_RESET.
    private const int DeviceRemoved = unchecked((int)0x887A0005);
    private const int DeviceReset = unchecked((int)0x887A0007);
    /// <summary>
    /// A frame that has not arrived within two seconds makes the grab fail with a timeout rather
    /// than hang.
    /// </summary>
    private static readonly TimeSpan FrameWait = TimeSpan.FromSeconds(2);

    private readonly Lock deviceLock = new();
    private readonly Lazy<Task<bool>> borderless = new(RequestBorderlessAsync);
    private IDirect3DDevice device = CreateDevice();

    public async Task<StillPicture> GrabAsync(nint monitor)
    {
        var used = Device();

        try
        {
            // Only a device-removed or device-reset failure is retried, and only once; a second
            // failure on the new device propagates.
            return await GrabAsync(monitor, used);
        }
        catch (Exception exception) when (exception.HResult is DeviceRemoved or DeviceReset)
        {
            // Replace is given the device this grab used, so concurrent grabs that failed on the
            // same device create only one replacement.
            return await GrabAsync(monitor, Replace(used));
        }
    }

    private async Task<StillPicture> GrabAsync(nint monitor, IDirect3DDevice captureDevice)
    {
        // Every grab awaits the same stored task, so the access request runs at most once per
        // process.
        var borderlessAllowed = await borderless.Value;
        var item = Direct3DDevices.MonitorItem(monitor);

        // Free-threaded, so the frame-arrived handler needs no dispatcher of its own.
        using var pool = Direct3D11CaptureFramePool.CreateFreeThreaded(
            captureDevice,
            DirectXPixelFormat.B8G8R8A8UIntNormalized,
            1,
            item.Size
        );

        using var session = pool.CreateCaptureSession(item);
        session.IsCursorCaptureEnabled = false;

        if (borderlessAllowed)
        {
            session.IsBorderRequired = false;
        }

        // Continuations run asynchronously so awaiting code never runs inside the capture thread's
        // frame-arrived callback.
        var arrived = new TaskCompletionSource<Direct3D11CaptureFrame>(
            TaskCreationOptions.RunContinuationsAsynchronously
        );

        void OnFrameArrived(Direct3D11CaptureFramePool source, object _)
        {
            var next = source.TryGetNextFrame();

            // Only the first frame completes the task; any later frame arriving before the pool
            // closes is disposed here so it is not leaked.
            if (next is not null && !arrived.TrySetResult(next))
            {
                next.Dispose();
            }
        }

        pool.FrameArrived += OnFrameArrived;
        session.StartCapture();

        // The session and pool are disposed after the copy below, so the frame's surface stays
        // valid until the bitmap holds its own pixels.
        using var frame = await arrived.Task.WaitAsync(FrameWait);
        using var bitmap = await SoftwareBitmap.CreateCopyFromSurfaceAsync(
            frame.Surface,
            BitmapAlphaMode.Premultiplied
        );

        return Pixels(bitmap);
    }

    /// <summary>
    /// The shared device, renewed when Windows says the old one is gone. The replacement is
    /// one compare-and-swap under the lock, so a thread that loses it but already holds the
    /// replacement goes straight on.
    /// </summary>
    private IDirect3DDevice Device()
    {
        lock (deviceLock)
        {
            return device;
        }
    }

    private IDirect3DDevice Replace(IDirect3DDevice lost)
    {
        lock (deviceLock)
        {
            // Only the thread still holding the current device replaces it; a thread that lost the
            // race takes the device already installed.
            if (ReferenceEquals(device, lost))
            {
                device = CreateDevice();
                // The lost device is disposed only after its replacement exists, so Device never
                // hands out a disposed one from this path.
                lost.Dispose();
            }

            return device;
        }
    }

    /// <summary>
    /// Asks Windows for borderless capture, once for the process. A refusal, or a failure to
    /// ask at all, means the capture keeps its border.
    /// </summary>
#pragma warning disable CA1031
    private static async Task<bool> RequestBorderlessAsync()
    {
        try
        {
            return await GraphicsCaptureAccess.RequestAccessAsync(GraphicsCaptureAccessKind.Borderless)
                == Windows.Security.Authorization.AppCapabilityAccess.AppCapabilityAccessStatus.Allowed;
        }
        catch (Exception exception) when (
            exception is COMException or UnauthorizedAccessException or InvalidOperationException
        )
        {
            return false;
        }
    }
#pragma warning restore CA1031

    private static StillPicture Pixels(SoftwareBitmap bitmap)
    {
        var width = bitmap.PixelWidth;
        var height = bitmap.PixelHeight;

        var stride = 0;

        using (var locked = bitmap.LockBuffer(BitmapBufferAccessMode.Read))
        {
            stride = locked.GetPlaneDescription(0).Stride;
        }

        // The buffer is sized by stride, not width, because CopyToBuffer writes padded rows;
        // widened to nint so large monitors do not overflow int.
        var rows = new byte[(nint)stride * height];

        bitmap.CopyToBuffer(rows.AsBuffer());

        // With no row padding the buffer is already tightly packed BGRA and is returned without a
        // second copy.
        if (stride == width * 4)
        {
            return new StillPicture(width, height, rows);
        }

        var packed = new byte[(nint)width * 4 * height];

        for (var y = 0; y < height; y++)
        {
            // Each row drops its padding: for width 1366 and stride 5472, 5464 bytes are kept and
            // 8 skipped per row.
            Buffer.BlockCopy(rows, y * stride, packed, y * width * 4, width * 4);
        }

        return new StillPicture(width, height, packed);
    }

    private static IDirect3DDevice CreateDevice()
    {
        var (device, context) = Direct3DDevices.CreateDevice();

        try
        {
            return Direct3DDevices.WinRtDevice(device);
        }
        finally
        {
            // The WinRT device holds its own reference, so the raw pointers are released whether
            // or not wrapping succeeded.
            Marshal.Release(context);
            Marshal.Release(device);
        }
    }

    public void Dispose()
    {
        lock (deviceLock)
        {
            device.Dispose();
        }
    }
}
