using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Failures that Windows reports (a COM or WinRT error, a file or access error, a wait that ran
/// out), told apart from faults in this code, which are left to surface as they are.
/// </summary>
internal static class SystemFailures
{
    public static bool IsSystemFailure(Exception exception) =>
        exception is ExternalException or IOException or UnauthorizedAccessException or TimeoutException;

    /// <summary>The message with its HRESULT, which is what a log reader can look up.</summary>
    public static string ForLog(Exception exception) =>
        $"{exception.Message.Trim()} (0x{exception.HResult:X8})";
}
