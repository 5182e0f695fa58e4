using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObdaRix.Infrastructure.Driver;

/// <summary>
/// One control call to the driver in flight at a time, made overlapped so that it can be
/// cancelled: by the caller's token, or by the device closing. Reusable across calls.
/// </summary>
internal sealed unsafe partial class OverlappedCall : IDisposable
{
    private const int ErrorInvalidHandle = 6;
    private const int ErrorIoPending = 997;
    private const int ErrorOperationAborted = 995;

    private readonly SafeFileHandle handle;
    private readonly CancellationToken closing;
    private readonly ManualResetEvent done = new(false);
    private readonly NativeOverlapped* overlapped = (NativeOverlapped*)NativeMemory.AllocZeroed((nuint)sizeof(NativeOverlapped));

    public OverlappedCall(SafeFileHandle handle, CancellationToken closing)
        => (this.handle, this.closing) = (handle, closing);

    public ControlResult Run(uint code, ReadOnlySpan<byte> input, Span<byte> output, CancellationToken cancel)
    {
        using var either = CancellationTokenSource.CreateLinkedTokenSource(closing, cancel);
        if (either.IsCancellationRequested) return new(ErrorOperationAborted, 0);

        *overlapped = default;
        done.Reset();
        overlapped->EventHandle = done.SafeWaitHandle.DangerousGetHandle();
        try
        {
            fixed (byte* sent = input)
            fixed (byte* received = output)
            {
                uint returned;
                if (DeviceIoControl(handle, code, sent, (uint)input.Length, received, (uint)output.Length, &returned, overlapped))
                    return new(0, (int)returned);
                var error = Marshal.GetLastPInvokeError();
                if (error != ErrorIoPending) return new(error, 0);

                // A cancellation withdraws the call; the wait below then ends with its abort.
                using (either.Token.Register(Cancel))
                {
                    if (GetOverlappedResult(handle, overlapped, out returned, true)) return new(0, (int)returned);
                    return new(Marshal.GetLastPInvokeError(), 0);
                }
            }
        }
        catch (ObjectDisposedException)
        {
            // The handle closed under the call: that is how a call sees a device that has gone.
            return new(ErrorInvalidHandle, 0);
        }
    }

    public void Dispose()
    {
        NativeMemory.Free(overlapped);
        done.Dispose();
    }

    private void Cancel()
    {
        try { CancelIoEx(handle, overlapped); }
        catch (ObjectDisposedException) { }
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool DeviceIoControl(SafeFileHandle device, uint ioControlCode, void* inBuffer, uint inBufferSize,
        void* outBuffer, uint outBufferSize, uint* bytesReturned, NativeOverlapped* overlapped);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetOverlappedResult(SafeFileHandle file, NativeOverlapped* overlapped,
        out uint bytesTransferred, [MarshalAs(UnmanagedType.Bool)] bool wait);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool CancelIoEx(SafeFileHandle file, NativeOverlapped* overlapped);
}
