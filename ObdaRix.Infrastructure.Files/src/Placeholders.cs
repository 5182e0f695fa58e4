using System.Buffers.Binary;
using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Files;

/// <summary>
/// The facility's placeholders as this location uses them: each carries as its identity the root it
/// belongs to and the Display's number for the item (12 bytes: root, then item, little-endian).
/// </summary>
internal static unsafe class Placeholders
{
    private const int IdentityLength = 12;

    /// <summary>FileAttributeTagInfo in FILE_INFO_BY_HANDLE_CLASS.</summary>
    private const int FileAttributeTagInfoClass = 9;

    /// <summary>CF_PLACEHOLDER_INFO_BASIC.</summary>
    private const int CfPlaceholderInfoBasic = 0;

    /// <summary>CF_CREATE_FLAG_NONE and CF_REVERT_FLAG_NONE.</summary>
    private const uint CfCreateFlagsNone = 0;
    private const uint CfRevertFlagsNone = 0;

    /// <summary>The root and item an identity names, or null when it is not one of this location's.</summary>
    public static (uint Root, ulong Item)? Read(ReadOnlySpan<byte> identity) => identity.Length == IdentityLength
        ? (BinaryPrimitives.ReadUInt32LittleEndian(identity), BinaryPrimitives.ReadUInt64LittleEndian(identity[4..]))
        : null;

    private static byte[] Identity(uint root, ulong item)
    {
        var identity = new byte[IdentityLength];
        BinaryPrimitives.WriteUInt32LittleEndian(identity, root);
        BinaryPrimitives.WriteUInt64LittleEndian(identity.AsSpan(4), item);
        return identity;
    }

    /// <summary>What the item at the path is to the facility; a plain item, or one that cannot be opened, reads as the default.</summary>
    public static LocalState State(string path)
    {
        using var file = Open(path, CfOpenFileFlags.None);
        if (file is null)
        {
            return default;
        }

        FileAttributeTagInfo tag;
        if (!CloudFilesNative.GetFileInformationByHandleEx(file.Handle, FileAttributeTagInfoClass, &tag, (uint)sizeof(FileAttributeTagInfo)))
        {
            return default;
        }

        var state = (CfPlaceholderState)CloudFilesNative.CfGetPlaceholderStateFromAttributeTag(tag.FileAttributes, tag.ReparseTag);
        if (state == CfPlaceholderState.Invalid || (state & CfPlaceholderState.Placeholder) == 0)
        {
            return default;
        }

        // The basic information ends with the identity, which follows a fixed part of 28 bytes.
        const int Fixed = 28;
        var buffer = stackalloc byte[Fixed + IdentityLength];
        var result = CloudFilesNative.CfGetPlaceholderInfo(file.Handle, CfPlaceholderInfoBasic, buffer, Fixed + IdentityLength, out _);
        var identity = result >= 0 ? Read(new ReadOnlySpan<byte>(buffer + Fixed, (int)Math.Min(*(uint*)(buffer + 24), IdentityLength))) : null;

        return new LocalState(
            true,
            (state & CfPlaceholderState.InSync) != 0,
            (state & CfPlaceholderState.Partial) != 0,
            identity?.Root ?? 0,
            identity?.Item ?? 0);
    }

    /// <summary>Creates the entries as placeholders in sync in the directory; the HRESULT the facility answered.</summary>
    public static int Create(string directory, uint root, IReadOnlyList<FileEntry> entries)
    {
        if (entries.Count == 0)
        {
            return 0;
        }

        var result = 0;
        WithCreateInfos(root, entries, (infos, count) =>
            result = CloudFilesNative.CfCreatePlaceholders(directory, infos, (uint)count, CfCreateFlagsNone, out _));
        return result;
    }

    /// <summary>
    /// The create information for the entries, valid only inside the body: names and identities are
    /// pinned for as long as it runs.
    /// </summary>
    public static void WithCreateInfos(uint root, IReadOnlyList<FileEntry> entries, CreateInfosBody body)
    {
        var infos = new CfPlaceholderCreateInfo[entries.Count];
        var pins = new List<GCHandle>(entries.Count * 2);
        try
        {
            for (var index = 0; index < entries.Count; index++)
            {
                var entry = entries[index];
                var name = GCHandle.Alloc(entry.Name + "\0", GCHandleType.Pinned);
                var identity = GCHandle.Alloc(Identity(root, entry.Id), GCHandleType.Pinned);
                pins.Add(name);
                pins.Add(identity);
                infos[index] = new CfPlaceholderCreateInfo
                {
                    RelativeFileName = name.AddrOfPinnedObject(),
                    FsMetadata = Metadata(entry),
                    FileIdentity = identity.AddrOfPinnedObject(),
                    FileIdentityLength = IdentityLength,
                    // Files are whole once fetched; folders are listed by the Display when first opened.
                    Flags = CfPlaceholderCreateFlags.MarkInSync,
                };
            }

            fixed (CfPlaceholderCreateInfo* array = infos)
            {
                body(array, infos.Length);
            }
        }
        finally
        {
            pins.ForEach(pin => pin.Free());
        }
    }

    /// <summary>Carries the Display's newer metadata to the placeholder and drops its content, which is fetched again when read.</summary>
    public static void Update(string path, FileEntry entry, uint root)
    {
        using var file = Open(path, CfOpenFileFlags.WriteAccess | CfOpenFileFlags.Exclusive);
        if (file is null)
        {
            return;
        }

        var metadata = Metadata(entry);
        fixed (byte* identity = Identity(root, entry.Id))
        {
            CloudFilesNative.CfUpdatePlaceholder(file.Handle, &metadata, identity, IdentityLength, null, 0,
                CfUpdateFlags.MarkInSync | CfUpdateFlags.Dehydrate, null, null);
        }
    }

    /// <summary>Makes the item a plain file or folder again, with what it holds.</summary>
    public static void Revert(string path)
    {
        using var file = Open(path, CfOpenFileFlags.WriteAccess | CfOpenFileFlags.Exclusive);
        if (file is not null)
        {
            CloudFilesNative.CfRevertPlaceholder(file.Handle, CfRevertFlagsNone, null);
        }
    }

    /// <summary>Makes an item that went up the Display's: a placeholder in sync, naming the item it became.</summary>
    public static bool Settle(string path, uint root, ulong item)
    {
        var isPlaceholder = State(path).IsPlaceholder;
        using var file = Open(path, CfOpenFileFlags.WriteAccess | CfOpenFileFlags.Exclusive);
        if (file is null)
        {
            return false;
        }

        fixed (byte* identity = Identity(root, item))
        {
            return (isPlaceholder
                ? CloudFilesNative.CfUpdatePlaceholder(file.Handle, null, identity, IdentityLength, null, 0, CfUpdateFlags.MarkInSync, null, null)
                : CloudFilesNative.CfConvertToPlaceholder(file.Handle, identity, IdentityLength, CfConvertFlags.MarkInSync, null, null)) >= 0;
        }
    }

    /// <summary>The metadata a placeholder shows for an entry: times, attributes and size.</summary>
    private static CfFsMetadata Metadata(FileEntry entry) => new()
    {
        BasicInfo = new FileBasicInfo
        {
            CreationTime = entry.Created.ToFileTime(),
            LastAccessTime = entry.Modified.ToFileTime(),
            LastWriteTime = entry.Modified.ToFileTime(),
            ChangeTime = entry.Modified.ToFileTime(),
            FileAttributes = (uint)((entry.IsFolder ? FileAttributes.Directory : FileAttributes.Normal)
                | (entry.IsHidden ? FileAttributes.Hidden : 0)
                | (entry.IsReadOnly && !entry.IsFolder ? FileAttributes.ReadOnly : 0)),
        },
        FileSize = entry.IsFolder ? 0 : (long)entry.Size,
    };

    private static ProtectedFile? Open(string path, CfOpenFileFlags flags) =>
        CloudFilesNative.CfOpenFileWithOplock(path, flags, out var handle) >= 0 ? new ProtectedFile(handle) : null;

    internal delegate void CreateInfosBody(CfPlaceholderCreateInfo* infos, int count);

    /// <summary>A handle the facility opened, closed with it.</summary>
    private sealed class ProtectedFile(nint protectedHandle) : IDisposable
    {
        public nint Handle { get; } = CloudFilesNative.CfGetWin32HandleFromProtectedHandle(protectedHandle);

        public void Dispose() => CloudFilesNative.CfCloseHandle(protectedHandle);
    }
}
