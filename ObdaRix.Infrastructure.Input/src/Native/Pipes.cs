using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>Overlapped writes to a pipe (fileapi.h, ioapiset.h), as kernel32 declares them.</summary>
internal static unsafe partial class Pipes
{
    /// <summary>Written may be null for an overlapped write, whose count comes from the overlapped result.</summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool WriteFile(SafeFileHandle file, byte* buffer, uint numberOfBytesToWrite, uint* numberOfBytesWritten,
        NativeOverlapped* overlapped);

    /// <summary>Waits at most the milliseconds given for the overlapped call to finish; false with WAIT_TIMEOUT when it has not.</summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetOverlappedResultEx(SafeFileHandle file, NativeOverlapped* overlapped, out uint numberOfBytesTransferred,
        uint milliseconds, [MarshalAs(UnmanagedType.Bool)] bool bAlertable);
}
