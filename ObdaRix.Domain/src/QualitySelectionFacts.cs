namespace ObdaRix.Domain;

/// <summary>
/// The inputs the quality negotiation classifies: the person's choice, the
/// recommendation, the raw qualification and what the display can decode.
/// </summary>
public sealed record QualitySelectionFacts(
	QualityChoice Choice,
	QualityLevel Recommendation,
	RawQualification Raw,
	bool DisplayDecodesRaw,
	bool DisplayDecodesCompressedVideo,
	// What the person asked the *encoder* for.
	EncoderPreference EncoderPreference = EncoderPreference.Automatic
);
