using System.Globalization;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// What a display's DNS-SD TXT record announces: its installation, the protocol version it
/// speaks, its device kind, whether its IPv6 is off, and whether it offers its keyboard and
/// mouse. A missing or malformed value reads as absent, never as a failure.
/// </summary>
internal sealed record AdvertisedRecord(
    InstallationId? Installation,
    int? ProtocolVersion,
    string? DeviceKind,
    bool IsIPv6Off,
    bool OffersKeyboardMouse)
{
    public const string InstallationKey = "installation";
    public const string ProtocolVersionKey = "protocolVersion";
    public const string DeviceKindKey = "deviceKind";
    public const string IPv6Key = "ipv6";
    public const string FeaturesKey = "features";

    /// <summary>Reads the TXT pairs; keys are matched case-insensitively and the first of a repeated key wins.</summary>
    public static AdvertisedRecord Parse(IReadOnlyList<KeyValuePair<string, string>> text)
    {
        string? Value(string key) =>
            text.FirstOrDefault(pair => string.Equals(pair.Key, key, StringComparison.OrdinalIgnoreCase)).Value;

        // An empty GUID identifies nothing, so it counts as missing.
        InstallationId? installation = Guid.TryParse(Value(InstallationKey), out var id) && id != Guid.Empty
            ? new InstallationId(id)
            : null;
        int? protocol = int.TryParse(Value(ProtocolVersionKey), NumberStyles.None, CultureInfo.InvariantCulture,
            out var version) && version > 0 ? version : null;
        var kind = Value(DeviceKindKey) is { Length: > 0 } named ? named : null;
        var features = (Value(FeaturesKey) ?? "").Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);

        return new AdvertisedRecord(installation, protocol, kind,
            string.Equals(Value(IPv6Key), "off", StringComparison.OrdinalIgnoreCase),
            features.Contains(FeatureOffer.KeyboardMouse, StringComparer.Ordinal));
    }
}
