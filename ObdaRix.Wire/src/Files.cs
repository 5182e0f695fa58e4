namespace ObdaRix.Wire;

/// <summary>
/// Names the version being replaced — snapshot identity under
/// LWW. The host answers replaced on a mismatch.
/// </summary>
public sealed record FileReplaced(ulong Item, string Version);

/// <summary>
/// Where a move or rename lands: node path, conflict item, own name.
/// </summary>
public sealed record FileDestination(string[] Path, ulong Item, string Name);

/// <summary>
/// A filesystem verb in one frame — superseding files-list,
/// files-stat, files-read and their replies; the file uploader
/// bundled into it.
/// </summary>
/// <param name="Root">The allow-listed root index.</param>
/// <param name="Path">Names from the root.</param>
/// <param name="Item">Hex OID of the addressed item.</param>
/// <param name="Cursor">Directory listing resume cursor.</param>
/// <param name="Version">Expected or returned bytes identity.</param>
/// <param name="Offset">Read slice start in bytes.</param>
/// <param name="Length">Read slice length in bytes.</param>
/// <param name="Name">Upload, folder and rename leaf name.</param>
/// <param name="Size">Upload size in bytes.</param>
/// <param name="Modified">Upload modification time, UTC ticks.</param>
/// <param name="Replaces">Update precondition version.</param>
/// <param name="To">Rename destination.</param>
/// <param name="Upload">Upload session id for commit or cancel.</param>
/// <param name="Request">The operation aborted by a cancel.</param>
public sealed record FilesRequest(
    long Id, string Op,
    long? Root = null, string[]? Path = null, ulong? Item = null,
    long? Cursor = null, string? Version = null,
    ulong? Offset = null, long? Length = null, string? Name = null,
    ulong? Size = null, long? Modified = null, FileReplaced? Replaces = null,
    FileDestination? To = null, long? Upload = null, long? Request = null) : IControlMessage
{
    /// <summary>Wire discriminator.</summary>
    public static ushort Kind => 261;

    /// <summary>
    /// Operations that address an existing node and so must carry root, path and item; commit and
    /// cancel instead name an upload or request id.
    /// </summary>
    private static readonly string[] Addressed =
        ["list", "stat", "read", "upload", "folder", "rename", "trash"];

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FilesLimits.RequestId(Id, "id");
        FieldCheck.Token(Op, FileOp.All, "op");
        var addressed = Addressed.Contains(Op);
        if (addressed)
        {
            // The root index must fit in 0 to uint.MaxValue even though the wire field is a long.
            _ = FieldCheck.Within(Required(Root, "root"), 0L,
                uint.MaxValue, "root");
            FilesLimits.Path(Required(Path, "path"), "path");
            // Only presence is required for the item; any ulong value is accepted.
            _ = Required(Item, "item");
        }

        // Addressed operations keep root, path and item; every other field is kept only for the
        // operations that use it and passed through check.Dropped otherwise, so a field sent with
        // the wrong operation never reaches the handler.
        return this with
        {
            Root = addressed ? Root : check.Dropped(Root, "root"),
            Path = addressed ? Path : check.Dropped(Path, "path"),
            Item = addressed ? Item : check.Dropped(Item, "item"),
            Cursor = Op == "list" ?
                Within(Cursor, 0L, uint.MaxValue, "cursor") :
                check.Dropped(Cursor, "cursor"),
            Version = Op is "read" or "trash" ?
                CheckedVersion() : check.Dropped(Version, "version"),
            Offset = Op == "read" ?
                Required(Offset, "offset") : check.Dropped(Offset, "offset"),
            Length = Op == "read" ?
                FieldCheck.Within(Required(Length, "length"), 1L,
                    4194304L, "length") :
                check.Dropped(Length, "length"),
            Name = Op is "upload" or "folder" ?
                CheckedName() : check.Dropped(Name, "name"),
            Size = Op == "upload" ?
                Required(Size, "size") : check.Dropped(Size, "size"),
            Modified = Op == "upload" ?
                Required(Modified, "modified") :
                check.Dropped(Modified, "modified"),
            Replaces = Op == "upload" ?
                CheckedReplaces() : check.Dropped(Replaces, "replaces"),
            To = Op == "rename" ?
                CheckedDestination() : check.Dropped(To, "to"),
            Upload = Op == "commit" ? FilesLimits.RequestId(
                Required(Upload, "upload"), "upload") :
                check.Dropped(Upload, "upload"),
            Request = Op == "cancel" ? FilesLimits.RequestId(
                Required(Request, "request"), "request") :
                check.Dropped(Request, "request")
        };
    }

    /// <summary>
    /// A read must name a version, while a trash may omit it; FilesLimits.Version sees null for a
    /// trash without one.
    /// </summary>
    private string CheckedVersion()
    {
        FilesLimits.Version(
            Op == "read" ? Required(Version, "version") : Version, "version");
        return Version!;
    }

    private string CheckedName()
    {
        var name = Required(Name, "name");
        FilesLimits.Name(name, "name");
        return name;
    }

    private FileReplaced? CheckedReplaces()
    {
        // Replaces is optional on an upload; the version inside it is checked under the
        // "replaces." prefix so a fault names replaces.version.
        FilesLimits.Version(Replaces?.Version, "version", "replaces.");
        return Replaces;
    }

    /// <summary>
    /// A rename must carry a destination, and its path and name are checked under the "to." prefix.
    /// </summary>
    private FileDestination CheckedDestination()
    {
        var destination = Required(To, "to");
        FilesLimits.Path(destination.Path, "path", "to.");
        FilesLimits.Name(destination.Name, "name", "to.");
        return destination;
    }

    /// <summary>
    /// Unlike FieldCheck.Within, this keeps the nullable value, so a list without a cursor stays
    /// null rather than being defaulted.
    /// </summary>
    private static long? Within(
        long? value, long least, long most, string key)
    {
        FieldCheck.Within(value, least, most, key);
        return value;
    }

    /// <summary>
    /// Two overloads because a nullable reference and a Nullable struct cannot share one generic
    /// constraint; both fault as InvalidField with the field key.
    /// </summary>
    private static T Required<T>(T? value, string key) where T : class =>
        value ?? throw new FieldFault(ControlFault.InvalidField, key);

    private static T Required<T>(T? value, string key) where T : struct =>
        value ?? throw new FieldFault(ControlFault.InvalidField, key);
}

/// <summary>
/// Every outcome of a filesystem verb in one frame.
/// </summary>
/// <param name="Items">The batched listing.</param>
/// <param name="Next">The cursor of an unfinished listing.</param>
/// <param name="Item">One metadata item.</param>
/// <param name="Length">Complete inline read content in bytes.</param>
public sealed record FilesReply(
    long Id, string Outcome, FileItem[]? Items = null,
    long? Next = null, FileItem? Item = null,
    long? Length = null) : IControlMessage
{
    /// <summary>Wire discriminator.</summary>
    public static ushort Kind => 262;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FilesLimits.RequestId(Id, "id");
        FieldCheck.Within(Next, 0L, uint.MaxValue, "next");
        // An inline read reply holds at most 4194304 bytes, the same ceiling a read request may
        // ask for, and may be zero for an empty slice.
        FieldCheck.Within(Length, 0L, 4194304L, "length");
        if (Items is not null)
        {
            // A listing batch holds at most 1000 items; a longer listing continues through the
            // Next cursor.
            _ = FieldCheck.Within(Items.Length, 0L,
                1000L, "items");
            // Each item is replaced in place by its checked copy, with its index in the fault
            // prefix, such as "items[3].".
            for (var i = 0; i < Items.Length; i++)
                Items[i] = Items[i].Checked(check, $"items[{i}].");
        }

        return this with
        {
            Outcome = check.Recognised(Outcome, FileOutcome.All, "failed", "outcome"),
            Item = Item?.Checked(check, "item.")
        };
    }
}
