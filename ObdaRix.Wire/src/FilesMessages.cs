namespace ObdaRix.Wire;

/// <summary>
/// The present state of file sharing.
/// </summary>
/// <param name="Sharing">Whether file sharing is on. A word outside the pair is read as
/// <c>off</c> and listed.</param>
public sealed record FilesSharingState(string Sharing) : IControlMessage
{
    /// <summary>Kind 60.</summary>
    public static ushort Kind => 60;

    /// <summary>
    /// Null stays null; an unknown word becomes "off", so an unrecognised state never reads as
    /// sharing on.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
        => this with { Sharing = check.Recognised(Sharing, FilesSharing.All, "off", "sharing") };
}

/// <summary>
/// One root the client opened, as the access state lists it.
/// </summary>
/// <param name="Id">The stable client id of the root.</param>
/// <param name="Kind">What the root is; a word outside the closed set is
/// <see cref="ControlFault.UnsupportedValue"/>.</param>
/// <param name="Name">The display name the client chose.</param>
/// <param name="Capacity">Byte capacity.</param>
/// <param name="Available">Bytes available now.</param>
/// <param name="ReadOnly">Whether the root refuses writes.</param>
public sealed record FileRoot(long Id, string Kind, string Name, ulong Capacity, ulong Available, bool? ReadOnly = null)
{
    /// <summary>Checks one root: the id's bounds, the kind's closed set and the name.</summary>
    internal void Check(string prefix)
    {
        // The id must fit an unsigned 32-bit range even though it is carried as a long.
        FieldCheck.Within(Id, 0, 4294967295L, "id", prefix);
        // A root of unknown kind faults the whole message rather than being dropped.
        FieldCheck.Token(Kind, FileRootKind.All, "kind", prefix);
        FilesLimits.Name(Name, "name", prefix);
    }
}

/// <summary>
/// One item of a directory listing.
/// </summary>
/// <param name="Id">The item id of this entry.</param>
/// <param name="Name">The file name.</param>
/// <param name="Kind">What the entry is.</param>
/// <param name="Size">Byte length.</param>
/// <param name="Modified">Last content change.</param>
/// <param name="Created">Creation.</param>
/// <param name="Version">An opaque value identifying this content revision.</param>
/// <param name="Hidden">Whether the entry is hidden.</param>
/// <param name="ReadOnly">Whether the entry refuses writes.</param>
public sealed partial record FileItem(ulong Id, string Name, string Kind, ulong? Size, long Modified,
    long Created, string Version, bool? Hidden = null, bool? ReadOnly = null)
{
}

/// <summary>
/// What the user has shared: allowed with an epoch and the roots, or not.
/// </summary>
/// <param name="Access">The closed <see cref="FilesAccess"/> pair.</param>
/// <param name="Epoch">A counter from 1 to 4294967295; required when allowed.</param>
/// <param name="Roots">Between 1 and 32 entries, each checked; required when allowed.</param>
public sealed record FilesAccessState(string Access, long? Epoch = null, FileRoot[]? Roots = null) : IControlMessage
{
    /// <summary>Kind 260.</summary>
    public static ushort Kind => 260;

    /// <summary>
    /// Allowed requires the epoch and the roots, each root its own checks and the array its
    /// bound. Otherwise an epoch or roots the sender attached anyway are listed and absorbed.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // An unknown access word faults before any other field is looked at.
        FieldCheck.Token(Access, FilesAccess.All, "access");
        // Any access other than allowed carries neither epoch nor roots; both are absorbed and
        // listed if sent.
        if (Access != "allowed")
        {
            return new FilesAccessState(Access, check.Dropped(Epoch, "epoch"),
                check.Dropped(Roots, "roots"));
        }

        // A missing epoch is an invalid field, while a present one outside 1 to 4294967295 is out
        // of range.
        _ = Epoch ?? throw new FieldFault(ControlFault.InvalidField, "epoch");
        FieldCheck.Within(Epoch.Value, 1, 4294967295L, "epoch");
        FileRoot[] roots = Roots ?? throw new FieldFault(ControlFault.InvalidField, "roots");
        // Between 1 and 32 roots; an allowed state with an empty array faults.
        FieldCheck.Within(roots.Length, 1, 32, "roots");
        for (var I = 0; I < roots.Length; I++)
        {
            // Each root's faults carry its index, for example "roots[0].kind"; the first faulting
            // root stops the check.
            roots[I].Check($"roots[{I}].");
        }

        // The message is delivered as sent once every check passes, with nothing clamped.
        return this;
    }
}

/// <summary>
/// Asks about file sharing; carries no fields.
/// </summary>
public sealed record FilesAsk : IControlMessage
{
    /// <summary>Kind 265.</summary>
    public static ushort Kind => 265;
}
