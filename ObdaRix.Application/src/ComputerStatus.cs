using System.Collections.Immutable;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A computer's state as the menu shows it: its displays, the displays nearby,
/// what blocks access, the licence, the notification area's icon and whether it sleeps.
/// </summary>
/// <param name="Displays">The whole fleet, each display's own state.</param>
/// <param name="Nearby">Displays that answer discovery but are not paired here.</param>
/// <param name="Block">What currently blocks access, if anything.</param>
/// <param name="Entitlement">What the licence service has granted.</param>
/// <param name="Icon">The notification area's icon.</param>
/// <param name="IsAsleep">Whether the computer is asleep; no display then counts as showing a picture.</param>
/// <param name="Pattern">The smoothness pattern, when one is known.</param>
/// <param name="ProFeatures">Whether Pro features are allowed, upgradable or locked.</param>
/// <param name="IPv6OffAdapter">The network adapter that has IPv6 turned off, if any.</param>
public sealed record ComputerStatus(
    IReadOnlyList<DisplayStatus> Displays,
    IReadOnlyList<NearbyDisplay> Nearby,
    AccessBlock? Block,
    EntitlementSnapshot? Entitlement,
    NotificationAreaIcon Icon,
    bool IsAsleep,
    SmoothnessPattern? Pattern = null,
    ProFeatureState ProFeatures = ProFeatureState.Locked,
    string? IPv6OffAdapter = null)
{
    /// <summary>
    /// The starting status before anything is published: no displays, nothing nearby, no block or
    /// licence, not asleep, and Pro locked by default.
    /// </summary>
    public static readonly ComputerStatus Empty = new([], [], null, null, new NotificationAreaIcon(false, null), false);

    /// <summary>How many displays are connected; none while asleep.</summary>
    public int DisplaysShowingPicture => IsAsleep ? 0 : Displays.Count(static display => display.Session.Phase.IsConnected);

    /// <summary>When the Pro trial ends, for a licensed trial with Pro allowed.</summary>
    public DateTimeOffset? ProTrialEndsAt =>
        ProFeatures == ProFeatureState.Allowed && Entitlement is { State: EntitlementState.Licensed, Tier: LicenceTier.Standard, ProTrialEndsAt: { } ends }
            ? AccessPolicy.ProEnd(Entitlement)
            : null;

    /// <summary>The Pro moment this account's screen names, or nothing without an account.</summary>
    public ProIntroductionState? ProIntroduction => (ProFeatures, Entitlement) switch
    {
        (ProFeatureState.Allowed, { Tier: LicenceTier.Pro }) => ProIntroductionState.Pro,
        (ProFeatureState.Allowed, { ProTrialEndsAt: not null }) => ProIntroductionState.Trial,
        (ProFeatureState.Upgradable, { ProTrialEndsAt: not null }) => ProIntroductionState.Ended,
        _ => null,
    };
}

/// <summary>
/// What is known of the computer's encoders: what blocks each codec, why texture
/// compression is unavailable, full-colour availability, the codec running now,
/// and which codecs have failed.
/// </summary>
public sealed record EncodingFacts(
    CodecBlock? Hevc,
    CodecBlock? H264,
    TileLayerReason? Bc7,
    FullColourAvailability Colour,
    CodecKind? Running,
    bool HevcFailed = false,
    bool H264Failed = false);

/// <summary>
/// Holds the latest <see cref="ComputerStatus" /> and tells listeners when it changes.
/// </summary>
public sealed class ComputerStatusBoard
{
    /// <summary>
    /// Starts as Empty so readers never see null before the first publish.
    /// </summary>
    public ComputerStatus Current { get; private set; } = ComputerStatus.Empty;
    public event Action<ComputerStatus>? Changed;

    /// <summary>The locked menu's Pro shortcut was pressed.</summary>
    public event Action? LockedProShortcutPressed;

    /// <summary>Raises <see cref="LockedProShortcutPressed"/>.</summary>
    internal void PressLockedProShortcut() => LockedProShortcutPressed?.Invoke();
    /// <summary>
    /// Stores the status and tells listeners, unless it shows the same thing as the current one.
    /// </summary>
    internal void Publish(ComputerStatus status)
    {
        // Records compare lists by reference, so an equal but freshly built list would count as a
        // change; Same compares them item by item instead.
        if (Same(status, Current)) return;
        // Current is set before Changed fires, so a listener that reads Current sees the new
        // status.
        Current = status;
        Changed?.Invoke(status);
    }

    /// <summary>Whether two statuses show the same thing, comparing the display lists item by item.</summary>
    static bool Same(ComputerStatus left, ComputerStatus right) =>
        left.Block == right.Block &&
        left.Entitlement == right.Entitlement &&
        left.IsAsleep == right.IsAsleep &&
        left.Icon == right.Icon &&
        left.Pattern == right.Pattern &&
        left.ProFeatures == right.ProFeatures &&
        left.IPv6OffAdapter == right.IPv6OffAdapter &&
        left.Displays.SequenceEqual(right.Displays) &&
        left.Nearby.SequenceEqual(right.Nearby);
}
