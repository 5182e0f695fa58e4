/*
 * Names every setting the computer keeps as a typed key: computer-wide keys are static fields
 * built once, while per-display keys are methods that build a fresh key on each call with the
 * display's installation id embedded in its name. The values themselves live in an ISettingsStore,
 * and the two extension methods read or write the three link keys of one display together, so
 * callers can handle them as one LinkPreferences value.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What a computer remembers about itself and about each installation it has met. Computer-wide and
/// per-installation, laid out in one place.
/// </summary>
public static class ComputerSettings
{
    /// <summary>
    /// Built with only a name, like the other keys here that are given no default value.
    /// </summary>
    public static readonly SettingKey<string?> Installation = new("computer.installation");

    public static readonly SettingKey<bool> EncryptConnections = new("connection.encrypt", false);

    public static readonly SettingKey<bool> ShowsMenuStatistics = new("advanced.showsMenuStatistics", true);

    public static readonly SettingKey<bool> ShowsStatisticsOverlay =
        new("advanced.showsStatisticsOverlay", false);

    /// <summary>How much the diagnostic log records.</summary>
    public static readonly SettingKey<LogVerbosity> LogVerbosity =
        new("advanced.logVerbosity", Application.LogVerbosity.Standard);

    /// <summary>The graphics card to use; unset by default.</summary>
    public static readonly SettingKey<string?> GraphicsCard = new("advanced.graphicsCard");

    /// <summary>The card whose driver last produced a working frame.</summary>
    public static readonly SettingKey<string?> WorkingGraphicsCard = new("driver.workingGraphicsCard");

    public static readonly SettingKey<bool> ShowsSignInScreen = new("console.showsSignInScreen", true);

    /// <summary>
    /// Unlike Installation, this key holds a typed InstallationId rather than a string.
    /// </summary>
    public static readonly SettingKey<InstallationId?> PrimaryDisplay =
        new("console.primaryDisplay");

    /// <summary>
    /// The key name puts the display's string form between fixed parts, so each display gets its
    /// own set of names; the value defaults to default(EncoderPreference).
    /// </summary>
    public static SettingKey<EncoderPreference> Encoder(InstallationId display) =>
        new($"display.{display}.encoder", default);

    public static SettingKey<bool> FullColour(InstallationId display) =>
        new($"display.{display}.fullColour", false);

    /// <summary>
    /// Domain is written out because, inside this class, FrameRateCap also names this method.
    /// </summary>
    public static SettingKey<FrameRateCap> FrameRateCap(InstallationId display) =>
        new($"display.{display}.frameRateCap", Domain.FrameRateCap.Sixty);

    public static SettingKey<BitRate?> BitRateLimit(InstallationId display) =>
        new($"display.{display}.bitRateLimit");

    public static SettingKey<bool> LowLatency(InstallationId display) =>
        new($"display.{display}.lowLatency", true);

    public static SettingKey<bool> KeepsMotionSmooth(InstallationId display) =>
        new($"display.{display}.keepsMotionSmooth", false);

    public static SettingKey<bool> PrefersThunderbolt(InstallationId display) =>
        new($"display.{display}.prefersThunderbolt", true);

    public static SettingKey<bool> AllowsNetworkMode(InstallationId display) =>
        new($"display.{display}.allowsNetworkMode", true);

    public static SettingKey<PreferredLinkClass> PreferredConnection(InstallationId display) =>
        new($"display.{display}.preferredConnection", PreferredLinkClass.Automatic);

    /// <summary>
    /// The three reads are passed positionally, so their order has to match the LinkPreferences
    /// constructor's parameter order.
    /// </summary>
    public static LinkPreferences LinkPreferences(this ISettingsStore settings, InstallationId display) =>
        new(settings.Read(PrefersThunderbolt(display)),
            settings.Read(AllowsNetworkMode(display)),
            settings.Read(PreferredConnection(display)));

    /// <summary>
    /// Writes the same three keys that LinkPreferences reads, as three separate writes.
    /// </summary>
    public static void WriteLinkPreferences(
        this ISettingsStore settings, InstallationId display, LinkPreferences preferences)
    {
        settings.Write(PrefersThunderbolt(display), preferences.PrefersThunderbolt);
        settings.Write(AllowsNetworkMode(display), preferences.AllowsNetworkMode);
        settings.Write(PreferredConnection(display), preferences.PreferredClass);
    }

    public static SettingKey<bool> KeyboardMouse(InstallationId display) =>
        new($"display.{display}.keyboardMouse", true);

    /// <summary>
    /// Defaults to false, whereas KeyboardMouse defaults to true.
    /// </summary>
    public static SettingKey<bool> OffersKeyboardMouse(InstallationId display) =>
        new($"display.{display}.offersKeyboardMouse", false);

    /// <summary>Unset until chosen; nothing is chosen in advance.</summary>
    public static SettingKey<QualityLevel?> Quality(InstallationId display, LinkKind link) =>
        new($"display.{display}.quality.{link}");
}
