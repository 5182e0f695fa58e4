using System.Text.RegularExpressions;

namespace ObdaRix.Domain;

/// <summary>
/// A player's own console: the computer it belongs to, and the displays of it they
/// confirmed.
/// </summary>
/// <remarks>
/// <see cref="Problem"/> tells whether the record is well-formed enough to be kept.
/// </remarks>
public sealed partial record ConsoleRecord(
    // the account this console belongs to
    string OwnerSid,
    // the computer the console belongs to
    InstallationId OwnerComputer,
    // what the obdarix draws; at most MaxDisplays
    IReadOnlyList<ConsoleDisplay> Displays,
    // the primary display; it must be one of Displays
    InstallationId? PrimaryDisplay,
    // the signed trial grant, if any
    SignedEntitlement? Entitlement = null,
    // whether the console shows the sign-in screen
    bool ShowsSignInScreen = true
)
{
    /// <summary>Most displays a console has.</summary>
    public const int MaxDisplays = 16;

    /// <summary>Longest player-chosen name a display carries.</summary>
    public const int MaxNameLength = 256;

    /// <summary>Length in bytes of a pinned key.</summary>
    public const int PinLength = 32;

    /// <summary>Why this record must not be kept, or <c>null</c> when it is well-formed.</summary>
    public string? Problem
    {
        get
        {
            // The pattern needs at least one sub-authority after the authority, so "S-1-5" alone
            // fails.
            if (!Sid().IsMatch(OwnerSid))
                return "the owner is not a user SID";

            if (OwnerComputer.Value == Guid.Empty)
                return "no owner Computer id";

            if (Displays.Count > MaxDisplays)
                return $"{Displays.Count} Displays, at most {MaxDisplays}";

            // Duplicate ids are caught before the per-display checks, so the first problem
            // reported reflects the whole record.
            if (Displays.DistinctBy(display => display.Id).Count() != Displays.Count)
                return "a Display appears twice";

            // Each connector slot holds one display; ConnectorIndex range is checked later per
            // display.
            if (Displays.DistinctBy(display => display.ConnectorIndex).Count() != Displays.Count)
                return "two Displays share a connector";

            // A null primary passes; otherwise it must match some display's id, so an empty
            // Displays list with a primary fails.
            if (PrimaryDisplay is { } primary && Displays.All(display => display.Id != primary))
                return "the primary Display is not in the record";

            // A present entitlement must carry between 1 and MaxTokenLength characters; a null
            // entitlement passes.
            if (Entitlement is { Token: { Length: > SignedEntitlement.MaxTokenLength or 0 } })
                return "the entitlement is empty or too long";

            // Reports only the first failing display in list order, or null when all pass.
            return Displays.Select(DisplayProblem).FirstOrDefault(problem => problem != null);
        }
    }

    private string? DisplayProblem(ConsoleDisplay display)
    {
        // A display may not reuse the owner computer's id.
        if (display.Id.Value == Guid.Empty || display.Id == OwnerComputer)
            return $"Display {display.Id}: not a Display id";

        if (string.IsNullOrWhiteSpace(display.Name) || display.Name.Length > MaxNameLength)
            return $"Display {display.Id}: name empty or longer than {MaxNameLength}";

        if (display.ConnectorIndex is < 0 or >= MaxDisplays)
            return $"Display {display.Id}: connector {display.ConnectorIndex} out of range";

        if (display.Measurements.DistinctBy(measurement => measurement.Link).Count() != display.Measurements.Count)
            return $"Display {display.Id}: two measurements of one link";

        if (display.PinnedIdentity is { } pin && !IsKey(pin))
            return $"Display {display.Id}: the pin is not a {PinLength}-byte key";

        return null;
    }

    /// <summary>
    /// The buffer holds 35 bytes so a longer key still decodes and fails the length test instead of
    /// failing to fit; only exactly 32 decoded bytes pass.
    /// </summary>
    private static bool IsKey(string base64) =>
        Convert.TryFromBase64String(base64, stackalloc byte[PinLength + 3], out var written) && written == PinLength;

    /// <summary>Matches a Windows security identifier.</summary>
    [GeneratedRegex(@"^S-1-[0-9]+(-[0-9]+)+$", RegexOptions.CultureInvariant)]
    private static partial Regex Sid();
}
