using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>Every stored setting the reset page wipes, named off one list (no string escapes the list).</summary>
public static class SettingsReset
{
    /// <summary>Each per-display setting's name, for the ones that belong under the Advanced dropdown.</summary>
    private static readonly Func<InstallationId, string>[] AdvancedOfDisplay =
    [
        id => ComputerSettings.Encoder(id).Name,
        id => ComputerSettings.FullColour(id).Name,
        id => ComputerSettings.PreferredConnection(id).Name,
        id => ComputerSettings.FrameRateCap(id).Name,
        id => ComputerSettings.BitRateLimit(id).Name,
        id => ComputerSettings.LowLatency(id).Name,
        id => ComputerSettings.KeepsMotionSmooth(id).Name,
    ];

    /// <summary>Every per-display setting's name, for the several-step reset to wipe.</summary>
    private static readonly Func<InstallationId, string>[] EveryOfDisplay =
    [
        .. AdvancedOfDisplay,
        id => ComputerSettings.PrefersThunderbolt(id).Name,
        id => ComputerSettings.AllowsNetworkMode(id).Name,
        id => ComputerCamera.UsesCamera(id).Name,
        id => ComputerSettings.KeyboardMouse(id).Name,
        // One quality per link kind.
        .. Enum.GetValues<LinkKind>().Select<LinkKind, Func<InstallationId, string>>(
            link => id => ComputerSettings.Quality(id, link).Name),
    ];

    /// <summary>Whether a setting's name lies under the given display.</summary>
    public static Func<string, bool> EveryOf(InstallationId display)
    {
        // The trailing dot keeps one display's prefix from matching another name that merely
        // starts with the same text; ordinal comparison avoids culture rules changing the match.
        var prefix = $"display.{display}.";
        return name => name.StartsWith(prefix, StringComparison.Ordinal);
    }

    /// <summary>The advanced, under the dropdown's one reset.</summary>
    public static Func<string, bool> AdvancedOf(InstallationId display) =>
        AdvancedOfDisplay.Select(name => name(display)).ToHashSet().Contains;

    /// <summary>Whether a setting's name is one the reset covers, globally or for its display.</summary>
    public static bool CoversAll(string name) =>
        Global.Contains(name) || DisplayOf(name) is { } display &&
            EveryOfDisplay.Any(nameOf => nameOf(display) == name);

    /// <summary>The display a setting's name rests on, absent off a per-display one.</summary>
    private static InstallationId? DisplayOf(string name)
    {
        // A name qualifies only when its first part is exactly "display" and its second parses as
        // a Guid; anything else, including an empty name, yields null and so is treated as not
        // per-display.
        var parts = name.Split('.');
        // Only the second segment is checked here, so the full name must still be compared against
        // the generated list to count as covered.
        return parts is ["display", var id, ..] &&
            Guid.TryParse(id, out var uuid) ? new InstallationId(uuid) : null;
    }

    /// <summary>Every setting of this computer as a whole.</summary>
    private static readonly HashSet<string> Global =
    [
        ComputerSettings.EncryptConnections.Name,
        ComputerSettings.ShowsMenuStatistics.Name,
        ComputerSettings.ShowsStatisticsOverlay.Name,
        ComputerSettings.LogVerbosity.Name,
        ComputerSettings.GraphicsCard.Name,
        ComputerSound.PlayingDisplay.Name,
        ComputerFiles.ShowsDisplayFiles.Name,
        // Every window feature shortcut carries two keys, on one its modifiers.
        .. Enum.GetValues<WindowShortcutRow>().SelectMany<WindowShortcutRow, string>(
            row => [WindowFeatures.IsOnKey(row).Name, WindowFeatures.ModifiersKey(row).Name]),
        WorkspaceStore.Saved.Name,
        SmartPower.SleepsAndWakesDisplays.Name,
        ComputerSettings.ShowsSignInScreen.Name,
        // Every screenshot setting's name.
        .. ScreenshotSettings.Names,
    ];
}
