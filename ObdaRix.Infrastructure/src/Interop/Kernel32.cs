using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace ObdaRix.Infrastructure.Interop;

/// <summary>Modules, files, pipes and handles (kernel32), as Windows declares them.</summary>
internal static unsafe partial class Kernel32
{
    /// <summary>GENERIC_WRITE and FILE_READ_ATTRIBUTES.</summary>
    public const uint GenericWrite = 0x40000000, FileReadAttributes = 0x80;

    /// <summary>OPEN_EXISTING.</summary>
    public const uint OpenExisting = 3;

    /// <summary>FILE_FLAG_OVERLAPPED, SECURITY_SQOS_PRESENT and SECURITY_IDENTIFICATION.</summary>
    public const uint FileFlagOverlapped = 0x40000000, SecuritySqosPresent = 0x00100000, SecurityIdentification = 0x00010000;

    /// <summary>ERROR_FILE_NOT_FOUND and ERROR_IO_PENDING.</summary>
    public const int ErrorFileNotFound = 2, ErrorIoPending = 997;

    /// <summary>PROCESS_QUERY_LIMITED_INFORMATION: enough to read a process's image path.</summary>
    private const uint QueryLimitedInformation = 0x1000;

    /// <summary>
    /// A null name gives the module of the running executable. The handle holds no reference count,
    /// so it is never freed.
    /// </summary>
    [LibraryImport("kernel32.dll", EntryPoint = "GetModuleHandleW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    public static partial nint GetModuleHandle(string? moduleName);

    /// <summary>
    /// Failure gives a SafeFileHandle whose IsInvalid is true rather than null.
    /// Marshal.GetLastPInvokeError then holds the reason, for example ErrorFileNotFound.
    /// </summary>
    [LibraryImport("kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    public static partial SafeFileHandle CreateFile(string fileName, uint desiredAccess, uint shareMode, nint securityAttributes,
        uint creationDisposition, uint flagsAndAttributes, nint templateFile);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool CloseHandle(nint handle);

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool CancelIoEx(nint file, NativeOverlapped* overlapped);

    /// <summary>
    /// Taking a SafeFileHandle keeps the pipe handle from being closed while the call runs.
    /// </summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetNamedPipeServerProcessId(SafeFileHandle pipe, out uint serverProcessId);

    /// <summary>The full path of the executable a process runs; null when the process cannot be opened or read.</summary>
    public static string? ImagePathOf(uint process)
    {
        // PROCESS_QUERY_LIMITED_INFORMATION is the least access that allows the path to be read.
        // Opening fails, giving 0, for processes this one may not query.
        nint handle = Processes.OpenProcess(QueryLimitedInformation, false, process);
        if (handle == 0)
        {
            return null;
        }

        try
        {
            // 1024 characters take 2048 bytes of stack. A longer path fails the call and yields
            // null rather than a cut-off path.
            char* buffer = stackalloc char[1024];
            // length goes in as the capacity in characters and comes back as the number of
            // characters written, without the terminator.
            uint length = 1024;
            return Processes.QueryFullProcessImageName(handle, 0, buffer, ref length) ? new string(buffer, 0, (int)length) : null;
        }
        finally
        {
            // The handle is closed whether or not the query succeeded, and the result of closing
            // is ignored.
            CloseHandle(handle);
        }
    }
}
