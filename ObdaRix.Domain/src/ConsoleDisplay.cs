namespace ObdaRix.Domain;

/// <summary>
/// One display of a console: which connector it sits at, what it is called, and which key
/// it is pinned to.
/// </summary>
/// <remarks>
/// Inside a ConsoleRecord, which checks it.
/// </remarks>
public sealed record ConsoleDisplay(
    // the display's id
    InstallationId Id,
    // what the owner called it; at most ConsoleRecord.MaxNameLength characters
    string Name,
    // what kind of device it is; absent for a PC or Mac that names none
    string? DeviceKind,
    // the most recent measurement of each link kind
    IReadOnlyList<LinkMeasurement> Measurements,
    // the quality level for each link kind
    IReadOnlyDictionary<LinkKind, QualityLevel> Qualities,
    // which connector this is: below ConsoleRecord.MaxDisplays
    int ConnectorIndex,
    // the key it is pinned to, Base64 of 32 bytes; absent when unpinned
    string? PinnedIdentity,
    // refuse this display if its link turned out unencrypted
    bool RequiresEncryption,
    // whether the link is up before sign-in
    bool LinkUpBeforeSignIn,
    // whether keyboard and mouse are used on this display
    bool KeyboardMouse = true
);
