using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Screenshots.Native;

/// <summary>Known folders (shlobj_core.h), as shell32 declares them.</summary>
internal static partial class Shell32
{
    /// <summary>SHGetKnownFolderPath: the path is allocated with CoTaskMemAlloc and freed by the caller, whatever the result.</summary>
    [LibraryImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath")]
    public static partial int GetKnownFolderPath(in Guid folderId, uint flags, nint token, out nint path);
}
