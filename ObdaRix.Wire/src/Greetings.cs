namespace ObdaRix.Wire;

/// <summary>The checks a greeting's identity, link and feature fields go through.</summary>
internal static class Greetings
{
    /// <summary>The longest identity text accepted, in UTF-8 bytes.</summary>
    private const int MaximumTextBytes = 256;

    /// <summary>The identity texts must be present and bounded, the build may not be negative
    /// and the protocol range must be ordered; an incompatible range passes, for the session to
    /// answer.</summary>
    internal static void CheckIdentity(string installation, string name, string model, string systemVersion,
        string appVersion, long build, long protocolVersion, long oldestProtocolVersion)
    {
        Text(installation, "installation");
        Text(name, "name");
        Text(model, "model");
        Text(systemVersion, "systemVersion");
        Text(appVersion, "appVersion");
        FieldCheck.Within(build, 0, long.MaxValue, "build");
        FieldCheck.Within(protocolVersion, 1, long.MaxValue, "protocolVersion");
        FieldCheck.Within(oldestProtocolVersion, 1, protocolVersion, "oldestProtocolVersion");
    }

    /// <summary>An optional descriptor: absent passes, present is checked as identity text.</summary>
    internal static void CheckDescriptor(string? value, string key)
    {
        if (value is not null) Text(value, key);
    }

    /// <summary>The link class, an unknown one read as <see cref="LinkClass.Unknown"/> and listed.</summary>
    internal static string Link(string linkClass, FieldCheck check)
        => check.Recognised(linkClass, LinkClass.All, LinkClass.Unknown, "linkClass");

    /// <summary>At most <see cref="FeatureOffer.MaximumCount"/> well-formed tokens; a token this
    /// build does not know passes, since only features both ends offer are used.</summary>
    internal static string[]? CheckFeatures(string[]? features)
    {
        if (features is null) return null;
        FieldCheck.Within(features.Length, 0, FeatureOffer.MaximumCount, "offeredFeatures");
        for (var index = 0; index < features.Length; index++)
            FieldCheck.Require(features[index] is { } feature && FeatureOffer.IsValidName(feature), $"offeredFeatures[{index}]");
        return features;
    }

    private static void Text(string? value, string key)
    {
        FieldCheck.Require(!string.IsNullOrEmpty(value), key);
        FieldCheck.Bytes(value, MaximumTextBytes, key);
    }
}

/// <summary>The prefix the sound and brightness messages name a clamped or listed field under:
/// their fields stand at the top of the message, so none.</summary>
internal static class SoundFields
{
    internal const string NoPrefix = "";
}

/// <summary>Text as a JSON string literal, for naming a received word in a fault.</summary>
internal static class JsonString
{
    internal static string Quote(string text) => $"\"{System.Text.Json.JsonEncodedText.Encode(text).Value}\"";
}
