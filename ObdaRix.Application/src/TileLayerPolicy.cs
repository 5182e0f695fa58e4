using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Decides how many of the two streams ride the BC7 layer.
///
/// A pure function of the facts: the link rate, what the encoder measured, what either
/// machine can decode in hardware, and what the person chose. It starts no encoder and opens
/// no channel.
/// </summary>
internal static class TileLayerPolicy
{
    /// <summary>QHD: above this area a capture counts as larger than QHD.</summary>
    private const long QhdPixelCount = 2560L * 1440L;

    /// <summary>The bytes one grid cell of a full change composes.</summary>
    private const long TileBlockBytes = 4096L;

    /// <summary>The lowest sustained link rate the layer is offered at.</summary>
    public static readonly BitRate LinkFloor = BitRate.MegabitsPerSecond(20);

    /// <summary>The probe's limits: above either, the computer is too slow for the layer.</summary>
    public static readonly TimeSpan TypedEncodeLimit = TimeSpan.FromMilliseconds(5);

    /// <summary>
    /// The whole-grid encode figure for the capture raster must stay within this; it is the second
    /// of the probe's two limits.
    /// </summary>
    public static readonly TimeSpan FullBetterEncodeLimit = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// The time scaling may add to a video frame while the layer runs alongside video.
    /// </summary>
    public static readonly TimeSpan ScaleAllowance = TimeSpan.FromMilliseconds(2);

    /// <summary>The time scaling may add to a video frame while the layer skips video.</summary>
    public static readonly TimeSpan MotionScaleAllowance = TimeSpan.FromMilliseconds(2.5);

    /// <summary>
    /// Burst rates a full change needs: a link below the one for the capture's size keeps full
    /// composition off.
    /// </summary>
    private static readonly BitRate BurstAboveQhd = BitRate.MegabitsPerSecond(500);
    private static readonly BitRate BurstAtOrBelowQhd = BitRate.MegabitsPerSecond(250);
    private static readonly TimeSpan FullChangeComposeLimit = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// A layer Decide allows is still dropped as too slow after a failure this session, or where
    /// video would no longer keep up with scaling added.
    /// </summary>
    public static TileLayerPlan Plan(TileLayerFacts facts)
    {
        (TileMode mode, TileLayerReason? reason) = Decide(facts);
        // Whole and OverlaySkip skip video, so they get the looser motion allowance and no
        // frame-interval check.
        if (mode != TileMode.None && (facts.FailedInSession || !VideoKeepsUp(facts, mode is TileMode.Whole or TileMode.OverlaySkip)))
        {
            reason = TileLayerReason.ComputerTooSlow;
            mode = TileMode.None;
        }

        return new TileLayerPlan(mode, reason, facts.DisplayClass, null);
    }

    /// <summary>
    /// Whether one whole change of the raster's grid composes within 100 ms at the measured
    /// compose rate; without a positive rate it does not.
    /// </summary>
    public static bool ComposesFullChange(long? composeRate, PixelSize raster)
    {
        // A null, zero or negative rate and an empty raster all answer false, which also keeps the
        // division below from running on zero.
        if (composeRate is not > 0 || raster.IsEmpty)
        {
            return false;
        }

        (int across, int down) = TileOffer.Grid(raster);
        // Seconds to compose every cell once; for example, a 40 by 23 grid at 4096 bytes a cell is
        // 3,768,320 bytes, so at 40 MB/s it takes about 0.094 s and passes.
        return (double)across * down * TileBlockBytes / composeRate.Value
            <= FullChangeComposeLimit.TotalSeconds;
    }

    /// <summary>
    /// Gates run in order and the first one that fails decides; a null reason means the answer is
    /// not settled yet, as with a pending offer, an unmeasured rate or a probe that has not
    /// answered.
    /// </summary>
    private static (TileMode Mode, TileLayerReason? Reason) Decide(TileLayerFacts facts)
    {
        if (facts.VideoCodec == CodecKind.Raw)
        {
            return (TileMode.None, null);
        }

        // A lossless codec the person chose always wins over the layer, before any measurement is
        // consulted.
        if (facts.Preference is EncoderPreference.Lossless)
        {
            return (TileMode.None, TileLayerReason.ManualCodec);
        }

        if (facts.Offer is { IsPending: true })
        {
            return (TileMode.None, null);
        }

        if (facts.Offer is not { } offer || !offer.Admits(facts.CaptureRaster))
        {
            return (TileMode.None, TileLayerReason.NotOffered);
        }

        if (facts.SustainedRate is not { } rate)
        {
            return (TileMode.None, null);
        }

        if (rate < LinkFloor)
        {
            return (TileMode.None, TileLayerReason.LinkTooSlow);
        }

        if (facts.ComputerProbe is null or TileEncoderProbeAnswer.Transient)
        {
            return (TileMode.None, null);
        }

        if (ProbeRulesOut(facts.ComputerProbe, facts.CaptureRaster))
        {
            return (TileMode.None, TileLayerReason.ComputerTooSlow);
        }

        bool overQhd = facts.CaptureRaster.PixelCount > QhdPixelCount;
        BitRate burst = overQhd ? BurstAboveQhd : BurstAtOrBelowQhd;
        // Full composition needs a full offer, the burst rate for the raster's size and a
        // whole-grid compose within 100 ms.
        bool composition = offer.Full && rate >= burst
            && ComposesFullChange(offer.ComposeRate, facts.CaptureRaster);

        // The person's GPU choice falls back to the overlay when a full change cannot be carried,
        // and otherwise reports the link where it is below the burst rate.
        if (facts.Preference == EncoderPreference.Bc7)
        {
            return composition
                ? (Full(offer), TileLayerReason.ManualBc7)
                : (offer.Layer
                    ? (TileMode.Overlay, TileLayerReason.FullNotCarried)
                    : (TileMode.None, rate < burst ? TileLayerReason.LinkTooSlow : TileLayerReason.ComputerTooSlow));
        }

        (TileMode mode, TileLayerReason reason) = Automatic(facts, offer, composition);

        // Where the automatic choice leaves the layer off, full colour still brings it up.
        if (mode is TileMode.None && facts.FullColour && offer.Layer)
        {
            // Full colour takes the overlay even at rates and sizes the automatic rules turn down;
            // whether it yields to video or leads follows the facts.
            return (facts.LayerYieldsToVideo ? TileMode.OverlayYielding : TileMode.Overlay, TileLayerReason.FullColour);
        }

        return (mode, reason);
    }

    private static (TileMode Mode, TileLayerReason Reason) Automatic(
        TileLayerFacts facts,
        TileOffer offer,
        bool carriesFull)
    {
        // Full carriage is adopted only where video lacks hardware decoding, or the raster is
        // limited and the display cannot decode HEVC in hardware.
        if (carriesFull && (!facts.VideoDecodesInHardware
            || (facts.IsRasterLimited && !facts.DisplayDecodesHevcInHardware)))
        {
            return (Full(offer), TileLayerReason.Adopted);
        }

        if (!facts.IsRasterLimited)
        {
            return (TileMode.None, TileLayerReason.RasterNotLimited);
        }

        if (!offer.Layer || facts.VideoCodec != CodecKind.Hevc)
        {
            return (TileMode.None, offer.Layer ? TileLayerReason.VideoNotHevc : TileLayerReason.NotOffered);
        }

        if (facts.CaptureRaster.PixelCount <= QhdPixelCount)
        {
            return (TileMode.None, TileLayerReason.RasterNotLimited);
        }

        return facts.Level == QualityLevel.Low
            ? (TileMode.Overlay, TileLayerReason.Adopted)
            : (TileMode.None, TileLayerReason.LevelNotLow);
    }

    /// <summary>
    /// Why the colour-block tile pass cannot run, or null where it can: the plan's gates,
    /// with the link rate checked only where one was measured.
    /// </summary>
    public static TileLayerReason? ColourBlock(
        EncoderPreference preference,
        TileOffer? offer,
        PixelSize captureRaster,
        BitRate? sustainedRate,
        TileEncoderProbeAnswer? computerProbe,
        bool failedInSession)
    {
        if (preference is EncoderPreference.Lossless)
        {
            return TileLayerReason.ManualCodec;
        }

        if (offer is { IsPending: true })
        {
            return null;
        }

        if (offer is not { Layer: true } || !offer.Admits(captureRaster))
        {
            return TileLayerReason.NotOffered;
        }

        // An unmeasured rate passes here, unlike in Plan, where it leaves the decision open.
        if (sustainedRate is { } rate && rate < LinkFloor)
        {
            return TileLayerReason.LinkTooSlow;
        }

        return !failedInSession && !ProbeRulesOut(computerProbe, captureRaster)
            ? null
            : TileLayerReason.ComputerTooSlow;
    }

    /// <summary>
    /// An Unsupported answer always rules out; a measured one rules out past either limit, and the
    /// whole-grid figure is checked only when a raster is given.
    /// </summary>
    public static bool ProbeRulesOut(TileEncoderProbeAnswer? probe, PixelSize? raster) => probe is TileEncoderProbeAnswer.Unsupported
        || probe is TileEncoderProbeAnswer.Measured { Figures: var f }
        && (f.TypedPercentile95 > TypedEncodeLimit
            || raster is { } size && f.FullBetter(size) > FullBetterEncodeLimit);

    /// <summary>Whether adding the layer keeps the step-B gates the probe can answer.</summary>
    private static bool VideoKeepsUp(TileLayerFacts facts, bool skippingVideo)
    {
        ScaledEncodeCost? cost = facts.ScaledVideoEncode;
        if (cost is null)
        {
            // Without a scaled-encode measurement there is nothing to hold the layer back.
            return true;
        }

        TimeSpan allowance = skippingVideo ? MotionScaleAllowance : ScaleAllowance;
        // A cost that is present but untimed counts as failing.
        if (cost is not ScaledEncodeCost.Timed timed || timed.Added > allowance)
        {
            return false;
        }

        // While video is kept, the scaled frame must also fit the frame interval; a frame rate
        // that is not valid leaves only the added-time gate.
        return skippingVideo
            || !facts.FrameRate.IsValid
            || timed.Scaled <= TimeSpan.FromSeconds(1d / facts.FrameRate.FramesPerSecond);
    }

    private static TileMode Full(TileOffer offer) => offer.Layer ? TileMode.OverlaySkip : TileMode.Whole;
}
