namespace ObdaRix.Domain;

/// <summary>
/// Helpers for the encoder preference.
/// </summary>
public static class EncoderPreferences
{
    /// <summary>The codec a preference names: H264 for H264, Hevc for anything else.</summary>
    public static CodecKind PreferredCodec(this EncoderPreference preference) =>
        preference == EncoderPreference.H264 ? CodecKind.H264 : CodecKind.Hevc;
}
