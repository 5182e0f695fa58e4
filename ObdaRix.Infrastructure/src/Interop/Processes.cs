using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>Opening processes and reading who they are (processthreadsapi.h, winbase.h, appmodel.h).</summary>
internal static unsafe partial class Processes
{
    [LibraryImport("kernel32.dll", SetLastError = true)]
    public static partial nint OpenProcess(uint desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, uint processId);

    /// <summary>Size is the buffer's length in characters going in, and the path's length without its terminator coming out.</summary>
    [LibraryImport("kernel32.dll", EntryPoint = "QueryFullProcessImageNameW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool QueryFullProcessImageName(nint process, uint flags, char* exeName, ref uint size);

    /// <summary>Returns a Windows error code; the length counts the terminator.</summary>
    [LibraryImport("kernel32.dll")]
    public static partial int GetApplicationUserModelId(nint process, ref uint applicationUserModelIdLength, char* applicationUserModelId);
}
