/*
 * Defines the wire vocabulary and limits for file sharing: string constant sets for sharing state,
 * access, root and item kinds, operations and outcomes, plus a change notification message and the
 * size rules for names, paths, version tokens and request ids. FilesChanged.Checked either accepts
 * an all-changed notice or requires between 1 and 256 folder entries, whose roots are bounded and
 * whose paths are checked through FilesLimits.Path and Name.
 */
using System.Text;

namespace ObdaRix.Wire;

public sealed record FileFolder (
    long Root,
#pragma warning disable CA1819 // Properties should not return arrays
    string[] Path);

public sealed record FilesChanged (
    long Epoch,
    ulong Counter,
    FileFolder[]? Changes = null,
    bool? All = null) : IControlMessage
{
    public static ushort Kind => 264;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // Zero is outside the allowed range, so an epoch of 0 is rejected.
        FieldCheck.Within(Epoch, 1, uint.MaxValue, "epoch");

        // When All is true the change list is passed to check.Dropped, and the result replaces it.
        if (All == true)
            return this with { Changes = check.Dropped(Changes, "changes") };

        // Otherwise a missing list is an InvalidField fault, while an empty array fails the length
        // check below.
        var changes = Changes ?? throw new FieldFault(ControlFault.InvalidField, "changes");

        FieldCheck.Within(changes.Length, 1, FilesLimits.MaximumChanges, "changes");

        for (var index = 0; index < changes.Length; index++)
        {
            // The prefix makes faults name the entry: a bad second component in the third entry is
            // reported as changes[2].path[1].
            var prefix = $"changes[{index}].";

            FieldCheck.Within(changes[index].Root, 0, uint.MaxValue, "root", prefix);
            FilesLimits.Path(changes[index].Path, "path", prefix);
        }

        // All is false or null at this point, and it is reset to null so that a false value is not
        // carried into the copy.
        return this with
        {
            All = null
        };
    }
#pragma warning restore CA1819
}

public static class FilesSharing
{
    public const string On = "on";
    public const string Off = "off";

    /// <summary>
    /// Each All array lists every constant of its class, as do the vocabulary classes below, so a
    /// new constant must also be added to its array to be listed.
    /// </summary>
    internal static readonly string[] All = [On, Off];
}

public static class FilesAccess
{
    public const string Allowed = "allowed";
    public const string AwaitingApproval = "awaitingApproval";
    public const string Denied = "denied";
    public const string NotShared = "notShared";

    internal static readonly string[] All =
        [Allowed, AwaitingApproval, Denied, NotShared];
}

public static class FileRootKind
{
    public const string Home = "home";
    public const string Disk = "disk";

    internal static readonly string[] All = [Home, Disk];
}

public static class FileItemKind
{
    public const string File = "file";
    public const string Folder = "folder";

    internal static readonly string[] All = [File, Folder];
}

public static class FileOp
{
    public const string List = "list";
    public const string Stat = "stat";
    public const string Read = "read";
    public const string Upload = "upload";
    public const string Commit = "commit";
    public const string Folder = "folder";
    public const string Rename = "rename";
    public const string Trash = "trash";
    public const string Cancel = "cancel";

    internal static readonly string[] All =
        [List, Stat, Read, Upload, Commit, Folder, Rename, Trash, Cancel];
}

public static class FileOutcome
{
    public const string Ok = "ok";
    public const string NotFound = "notFound";
    public const string Moved = "moved";
    public const string Changed = "changed";
    public const string Exists = "exists";
    public const string Conflict = "conflict";
    public const string Denied = "denied";
    public const string NoSpace = "noSpace";
    public const string TooLarge = "tooLarge";
    public const string Invalid = "invalid";
    public const string Cancelled = "cancelled";
    public const string Failed = "failed";

    internal static readonly string[] All =
        [Ok, NotFound, Moved, Changed, Exists, Conflict, Denied, NoSpace,
         TooLarge, Invalid, Cancelled, Failed];
}

public static class FilesLimits
{
    public const int MaximumNameBytes = 255;
    public const int MaximumPathDepth = 64;
    public const int MaximumRoots = 32;
    public const int MaximumItemsPerReply = 1000;
    public const int MaximumChanges = 256;
    public const int MaximumOpenRequests = 32;
    /// <summary>
    /// 4 * 1024 * 1024 is 4194304 bytes.
    /// </summary>
    public const long MaximumReadLength = 4 * 1024 * 1024;
    public const int MaximumVersionBytes = 64;
    /// <summary>
    /// Base64 encodes 64 bytes as 4 * ceil(64 / 3) = 88 characters with padding, so this bounds the
    /// text of the largest allowed token.
    /// </summary>
    const int MaximumVersionText = 88;

    // A name is a single path component: no separator, no null, at least one
    // byte, at most 255 bytes of UTF-8, and not a reserved relative marker. A
    // name that merely contains whitespace is fine.
    public static bool IsValidName(string name)
    {
        // Only '/' counts as a separator, so a backslash is an ordinary character in a name.
        if (name is "." or ".." || name.Contains('/') || name.Contains('\0'))
            return false;

        // The check counts UTF-8 bytes rather than chars: 128 two-byte characters make 256 bytes,
        // and that name fails.
        var bytes = Encoding.UTF8.GetByteCount(name);

        return bytes is >= 1 and <= MaximumNameBytes;
    }

    internal static void Name(string name, string key, string prefix = "")
    {
        // The byte count is recomputed only to choose the fault code, so a name that is over 255
        // bytes and also contains '/' reports OutOfRange.
        if (!IsValidName(name))
            throw new FieldFault(
                Encoding.UTF8.GetByteCount(name) > MaximumNameBytes
                    ? ControlFault.OutOfRange          // over 255 bytes
                    : ControlFault.UnsupportedValue,   // empty, "/", "\0", "." or ".."
                prefix + key);
    }

    internal static void Path(string[] path, string key, string prefix = "")
    {
        // An empty path passes, and each of up to 64 components is checked as a name with an
        // indexed key.
        FieldCheck.Within(path.Length, 0, MaximumPathDepth, key, prefix);

        for (var index = 0; index < path.Length; index++)
            Name(path[index], $"{key}[{index}]", prefix);
    }

    // An opaque version token, carried as Base64, which must decode to between
    // 1 and 64 bytes. Absence is allowed.
    internal static void Version(string? version, string key, string prefix = "")
    {
        if (version is null)
            return;

        FieldCheck.Bytes(version, MaximumVersionText, key, prefix);

        // At most 88 characters decode to at most 66 bytes, so this buffer always has room for the
        // decoded result.
        Span<byte> decoded = stackalloc byte[MaximumVersionText];

        // The length is checked after decoding, so a valid 88-character string that decodes to 65
        // or 66 bytes still fails, as does text that is not Base64.
        if (!Convert.TryFromBase64String(version, decoded, out var length)
            || length is < 1 or > MaximumVersionBytes)
            throw new FieldFault(ControlFault.UnsupportedValue, prefix + key);
    }

    // A request id is nonzero and fits in 32 bits.
    internal static long RequestId(long id, string key)
        => FieldCheck.Within(id, 1, uint.MaxValue, key);
}
