using System;
using System.IO;
using System.Text.Json;
using ObdaRix.Infrastructure.Account;

namespace ObdaRix.App;

/// <summary>
/// Settings loaded from <c>appsettings.json</c> beside the executable. Unset location properties
/// resolve to paths under <c>%LOCALAPPDATA%\ObdaRix</c>.
/// </summary>
/// <remarks>Initializes a new instance of the <see cref="AppConfiguration"/> class.</remarks>
/// <param name="GoogleDesktopClientId">The Google Cloud desktop-app OAuth client identifier.</param>
/// <param name="GoogleDesktopClientSecret">The Google Cloud desktop-app OAuth client secret.</param>
/// <param name="AppcastUrl">The update feed URL.</param>
/// <param name="AppcastPublicKey">The public key that verifies update signatures.</param>
/// <param name="PurchasePageUrl">The purchase page URL.</param>
/// <param name="DataFolder">The folder for user data (logs, settings); empty uses the per-user default.</param>
internal sealed record AppConfiguration(
    string GoogleDesktopClientId,
    string GoogleDesktopClientSecret,
    string AppcastUrl,
    string AppcastPublicKey,
    string PurchasePageUrl,
    string DataFolder)
{
    /// <summary>Loads the configuration from <c>appsettings.json</c> beside the executable.</summary>
    /// <returns>The loaded configuration.</returns>
    /// <exception cref="FileNotFoundException">The file is absent.</exception>
    /// <exception cref="InvalidDataException">It contained no settings.</exception>
    public static AppConfiguration Load()
    {
        using FileStream stream = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
        // The deserializer returns null when the file holds the JSON literal null. That case
        // becomes InvalidDataException, so callers never receive a null configuration.
        return JsonSerializer.Deserialize(stream, AppConfigurationJson.Default.AppConfiguration)
            ?? throw new InvalidDataException("appsettings.json is empty.");
    }

    /// <summary>Gets the user-data root (configured or the per-user default).</summary>
    public string DataRoot => DataFolder.Length > 0
        ? DataFolder
        : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObdaRix");

    /// <summary>Gets the diagnostic log directory.</summary>
    public string Logs => Path.Combine(DataRoot, "Logs");

    /// <summary>Gets the recording directory.</summary>
    public string Recordings => Path.Combine(DataRoot, "Recordings");

    /// <summary>Gets the persisted settings file.</summary>
    public string Settings => Path.Combine(DataRoot, "settings.json");

    /// <summary>Gets the secure data directory.</summary>
    public string Secure => Path.Combine(DataRoot, "Secure");

    /// <summary>Gets the Google OAuth client, or <see langword="null"/> when none is configured.</summary>
    public GoogleDesktopClient? Google => GoogleDesktopClientId.Length > 0
        ? new GoogleDesktopClient(GoogleDesktopClientId, GoogleDesktopClientSecret.Length > 0 ? GoogleDesktopClientSecret : null)
        : null;
}
