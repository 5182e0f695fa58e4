namespace ObdaRix.Application;

using ObdaRix.Domain;

// The facts a tile layer's plan turns on — what was offered, what chose it, what the two ends
// decode in hardware, and how fast the link stayed.
//
// The record's value equality compares every fact, so what differs between two layers is
// exactly what differs between two records.
internal sealed record TileLayerFacts(
    QualityLevel Level,
    EncoderPreference Preference,
    CodecKind VideoCodec,

    // What the stream holds.
    PixelSize CaptureRaster,

    // What a tile costs to decode and send.
    PixelSize VideoRaster,
    FrameRate FrameRate,

    // What the peer advertised, and what each end can decode in hardware.
    TileOffer Offer,
    bool DisplayDecodesHevcInHardware,
    bool VideoDecodesInHardware,

    // What the link actually carried, if it has been running long enough to hold any
    // opinion about it at all.
    BitRate? SustainedRate,

    // What it took to encode a layer-sized picture on this computer, if a probe has
    // measured it.
    TileEncoderProbeAnswer? ComputerProbe,

    // What it takes to encode what the live layer is actually being encoded for, this
    // session. Null where no probe has yet measured anything comparable, which must not be
    // read as a result.
    ScaledEncodeCost? ScaledVideoEncode,

    // The layer's encoder has already been lost this session.
    bool FailedInSession,

    bool FullColour,

    // The live video stream still being delivered for the layer.
    bool VideoRefinesStill)
{
    // The display's hardware H.264 ceiling.
    private static readonly PixelSize H264Box = new(4096, 2304);

    // Whether the layer is softer than what the stream holds: the raster actually being sent
    // is smaller than the capture raster in either dimension.
    public bool IsRasterLimited =>
        VideoRaster.Width < CaptureRaster.Width || VideoRaster.Height < CaptureRaster.Height;

    // The layer covers a moving picture: a detail level, an HEVC stream sent at the full
    // capture raster, and the video still refining the still.
    public bool LayerYieldsToVideo =>
        Level is QualityLevel.High or QualityLevel.Medium &&
        VideoCodec == CodecKind.Hevc &&
        CaptureRaster == VideoRaster &&
        VideoRefinesStill;

    // Which decoder class the display falls into. Derived rather than stored — it decides
    // nothing of its own.
    public Bc7DisplayClass DisplayClass
    {
        // The first matching condition decides, so the order of these checks is part of the rule.
        get
        {
            // The hardware check comes first, so a display without hardware video decode is
            // NoHardwareDecode whatever the codec or raster.
            if (!VideoDecodesInHardware)
            {
                return Bc7DisplayClass.NoHardwareDecode;
            }

            // Any codec other than HEVC falls into the H.264 branch.
            if (VideoCodec != CodecKind.Hevc)
            {
                // Only an H.264 stream reaches this check. When the capture raster fits the H.264
                // box in neither orientation, the display class is the boxed one; FitsEitherWay
                // allows a rotated fit, so a 2304x4096 capture still counts as plain H.264.
                return !TileOffer.FitsEitherWay(CaptureRaster, H264Box)
                    ? Bc7DisplayClass.BoxedH264
                    : Bc7DisplayClass.H264;
            }

            // An HEVC stream gets no raster test here. The H264Box limit applies only to H.264.
            return Bc7DisplayClass.Hevc;
        }
    }
}
