namespace ObdaRix.Domain;

/// <summary>
/// A screen previously saved, kept so it can be found again.
/// </summary>
public sealed record SavedScreen(
    string? Id,
    string? Name)
{
    /// <summary>
    /// The screen for a display.
    /// </summary>
    public static SavedScreen OfDisplay(InstallationId display, string name) =>
        new($"display:{display.Value}", name);

    /// <summary>
    /// The screen for a monitor, by its device path.
    /// </summary>
    public static SavedScreen OfMonitor(string devicePath, string name) =>
        new($"monitor:{devicePath}", name);
}
