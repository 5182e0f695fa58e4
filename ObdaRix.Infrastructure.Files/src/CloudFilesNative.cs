using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Files;

/// <summary>The Cloud Files API (cfapi.h) as Windows declares it, with the one file-information call it is used with.</summary>
internal static unsafe partial class CloudFilesNative
{
    [LibraryImport("cldapi.dll", StringMarshalling = StringMarshalling.Utf16)]
    public static partial int CfConnectSyncRoot(string syncRootPath, CfCallbackRegistration* callbackTable,
        nint callbackContext, uint connectFlags, out long connectionKey);

    [LibraryImport("cldapi.dll")]
    public static partial int CfDisconnectSyncRoot(long connectionKey);

    [LibraryImport("cldapi.dll")]
    public static partial int CfExecute(in CfOperationInfo opInfo, ref CfOperationParameters opParams);

    [LibraryImport("cldapi.dll", StringMarshalling = StringMarshalling.Utf16)]
    public static partial int CfOpenFileWithOplock(string filePath, CfOpenFileFlags flags, out nint protectedHandle);

    [LibraryImport("cldapi.dll")]
    public static partial nint CfGetWin32HandleFromProtectedHandle(nint protectedHandle);

    [LibraryImport("cldapi.dll")]
    public static partial void CfCloseHandle(nint fileHandle);

    [LibraryImport("cldapi.dll")]
    public static partial uint CfGetPlaceholderStateFromAttributeTag(uint fileAttributes, uint reparseTag);

    /// <summary>InfoClass is a CF_PLACEHOLDER_INFO_CLASS: 0 basic, 1 standard.</summary>
    [LibraryImport("cldapi.dll")]
    public static partial int CfGetPlaceholderInfo(nint fileHandle, int infoClass, void* infoBuffer,
        uint infoBufferLength, out uint returnedLength);

    [LibraryImport("cldapi.dll", StringMarshalling = StringMarshalling.Utf16)]
    public static partial int CfCreatePlaceholders(string baseDirectoryPath, CfPlaceholderCreateInfo* placeholderArray,
        uint placeholderCount, uint createFlags, out uint entriesProcessed);

    /// <summary>DehydrateRangeArray is a CF_FILE_RANGE array, and UpdateUsn a USN.</summary>
    [LibraryImport("cldapi.dll")]
    public static partial int CfUpdatePlaceholder(nint fileHandle, CfFsMetadata* fsMetadata, void* fileIdentity,
        uint fileIdentityLength, void* dehydrateRangeArray, uint dehydrateRangeCount, CfUpdateFlags updateFlags,
        long* updateUsn, NativeOverlapped* overlapped);

    [LibraryImport("cldapi.dll")]
    public static partial int CfRevertPlaceholder(nint fileHandle, uint revertFlags, NativeOverlapped* overlapped);

    [LibraryImport("cldapi.dll")]
    public static partial int CfConvertToPlaceholder(nint fileHandle, void* fileIdentity, uint fileIdentityLength,
        CfConvertFlags convertFlags, long* convertUsn, NativeOverlapped* overlapped);

    /// <summary>FileInformationClass is a FILE_INFO_BY_HANDLE_CLASS.</summary>
    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static partial bool GetFileInformationByHandleEx(nint file, int fileInformationClass, void* fileInformation,
        uint bufferSize);
}

/// <summary>CF_CALLBACK_TYPE.</summary>
internal enum CfCallback : uint
{
    FetchData = 0,
    CancelFetchData = 2,
    FetchPlaceholders = 3,
    NotifyDelete = 9,
    NotifyRename = 11,

    /// <summary>CF_CALLBACK_TYPE_NONE, which ends a registration table.</summary>
    None = 0xFFFFFFFF,
}

/// <summary>CF_CALLBACK_RENAME_FLAGS.</summary>
[Flags]
internal enum CfCallbackRenameFlags : uint
{
    TargetInScope = 0x4,
}

/// <summary>CF_CONNECT_FLAGS.</summary>
[Flags]
internal enum CfConnectFlags : uint
{
    RequireProcessInfo = 0x2,
    RequireFullFilePath = 0x4,
}

/// <summary>CF_OPERATION_TYPE.</summary>
internal enum CfOperation : uint
{
    TransferData = 0,
    TransferPlaceholders = 4,
    AckDelete = 6,
    AckRename = 7,
}

/// <summary>CF_OPERATION_TRANSFER_PLACEHOLDERS_FLAGS.</summary>
[Flags]
internal enum CfTransferFlags : uint
{
    DisableOnDemandPopulation = 0x2,
}

/// <summary>CF_OPEN_FILE_FLAGS.</summary>
[Flags]
internal enum CfOpenFileFlags : uint
{
    None = 0x0,
    Exclusive = 0x1,
    WriteAccess = 0x2,
}

/// <summary>CF_PLACEHOLDER_STATE.</summary>
[Flags]
internal enum CfPlaceholderState : uint
{
    Placeholder = 0x1,
    InSync = 0x8,
    Partial = 0x10,
    Invalid = 0xFFFFFFFF,
}

/// <summary>CF_PLACEHOLDER_CREATE_FLAGS.</summary>
[Flags]
internal enum CfPlaceholderCreateFlags : uint
{
    MarkInSync = 0x2,
}

/// <summary>CF_UPDATE_FLAGS.</summary>
[Flags]
internal enum CfUpdateFlags : uint
{
    MarkInSync = 0x2,
    Dehydrate = 0x4,
}

/// <summary>CF_CONVERT_FLAGS.</summary>
[Flags]
internal enum CfConvertFlags : uint
{
    MarkInSync = 0x1,
}

/// <summary>CF_CALLBACK_REGISTRATION: Callback points to a CF_CALLBACK, void (CF_CALLBACK_INFO*, CF_CALLBACK_PARAMETERS*).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CfCallbackRegistration
{
    public uint Type;
    public nint Callback;
}

/// <summary>CF_CALLBACK_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CfCallbackInfo
{
    public uint StructSize;
    public long ConnectionKey;
    public nint CallbackContext;
    public nint VolumeGuidName;
    public nint VolumeDosName;
    public uint VolumeSerialNumber;
    public long SyncRootFileId;
    public nint SyncRootIdentity;
    public uint SyncRootIdentityLength;
    public long FileId;
    public long FileSize;
    public nint FileIdentity;
    public uint FileIdentityLength;
    public nint NormalizedPath;
    public long TransferKey;
    public byte PriorityHint;
    public nint CorrelationVector;

    /// <summary>A CF_PROCESS_INFO: StructSize, then ProcessId.</summary>
    public nint ProcessInfo;
    public long RequestKey;
}

/// <summary>CF_OPERATION_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CfOperationInfo
{
    public uint StructSize;
    public uint Type;
    public long ConnectionKey;
    public long TransferKey;
    public nint CorrelationVector;
    public nint SyncStatus;
    public long RequestKey;
}

/// <summary>
/// CF_OPERATION_PARAMETERS with the TransferData and TransferPlaceholders members of its union, which
/// share Flags and CompletionStatus; ParamSize tells the facility how much of the union is used.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 48)]
internal unsafe struct CfOperationParameters
{
    [FieldOffset(0)] public uint ParamSize;
    [FieldOffset(8)] public uint Flags;
    [FieldOffset(12)] public int CompletionStatus;

    [FieldOffset(16)] public nint Buffer;
    [FieldOffset(24)] public long Offset;
    [FieldOffset(32)] public long Length;

    [FieldOffset(16)] public long PlaceholderTotalCount;
    [FieldOffset(24)] public CfPlaceholderCreateInfo* PlaceholderArray;
    [FieldOffset(32)] public uint PlaceholderCount;
    [FieldOffset(36)] public uint EntriesProcessed;
}

/// <summary>CF_PLACEHOLDER_CREATE_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CfPlaceholderCreateInfo
{
    public nint RelativeFileName;
    public CfFsMetadata FsMetadata;
    public nint FileIdentity;
    public uint FileIdentityLength;
    public CfPlaceholderCreateFlags Flags;
    public int Result;
    public long CreateUsn;
}

/// <summary>CF_FS_METADATA.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct CfFsMetadata
{
    public FileBasicInfo BasicInfo;
    public long FileSize;
}

/// <summary>FILE_BASIC_INFO: the times are FILETIMEs.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FileBasicInfo
{
    public long CreationTime;
    public long LastAccessTime;
    public long LastWriteTime;
    public long ChangeTime;
    public uint FileAttributes;
}

/// <summary>FILE_ATTRIBUTE_TAG_INFO.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FileAttributeTagInfo
{
    public uint FileAttributes;
    public uint ReparseTag;
}
