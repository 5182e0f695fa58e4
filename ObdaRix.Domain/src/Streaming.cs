namespace ObdaRix.Domain;

public enum CodecKind { Raw, Hevc, H264 }

public enum CompressedRasterRule { DesktopPixels, OnePixelPerPoint }

public enum EncoderPreference { Automatic, Lossless, Hevc, H264, Bc7 }

public enum FrameRateCap
{
    /// <summary>
    /// Each value is the cap in frames per second, so casting to int gives the rate itself, for
    /// example 45.
    /// </summary>
    Thirty = 30,
    FortyFive = 45,
    Sixty = 60,
}

public enum PixelLayout { Nv12VideoRange, Bgra }

public enum QualityLevel { Low, Medium, High, Highest }

public enum QualityNote { LinkMeasuredSlower }

public enum QualityRestriction
{
    /// <summary>
    /// Each value names one reason a quality level is held back.
    /// </summary>
    LinkTooSlowForLossless,
    RawFailedInSession,
    RawFailedWithDisplay,
    DisplayCannotDecode,
}

#if false // declared in EncoderRasterLadder.cs
public enum RasterStep { Down, Up }
#endif

/// <summary>
/// Qualifications move from Unconfirmed through the confirmed or measured states, and the two
/// Failed values record the scope of the failure: the session, or the display.
/// </summary>
public enum RawQualification
{
    Unconfirmed,
    Confirmed,
    ConfirmedBelowRawRate,
    MeasuredBelowRawRate,
    FailedInSession,
    FailedWithDisplay,
}
