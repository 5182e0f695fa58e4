namespace ObdaRix.Application;
using System.Linq;
using ObdaRix.Domain;

///<summary>The facts the menu's encoding picture is read off, kept apart from any window.</summary>
internal static class EncodingFactsPolicy
{
    ///<summary>What a plan's inputs say about each encoding, with the codec encoding now, or nothing while one is only starting.</summary>
    public static EncodingFacts Of(StreamPlanInputs inputs, CodecKind? running, bool highestAllowed)
        => new(
            Block(CodecKind.Hevc, inputs.Encoders.HevcMaximum, inputs.Display),
            Block(CodecKind.H264, inputs.Encoders.H264Maximum, inputs.Display),
            Bc7Block(inputs),
            Colour(inputs, highestAllowed),
            running,
            inputs.FailedCodecs.Contains(CodecKind.Hevc),
            inputs.FailedCodecs.Contains(CodecKind.H264));

    ///<summary>Why a compressed codec cannot be used — the display does not decode it, or this computer could open no encoder for it — or nothing, when both can.</summary>
    private static CodecBlock? Block(CodecKind codec, PixelSize? encoderMaximum, DisplayFacts display)
        => display.Format(codec, PixelLayout.Nv12VideoRange) == null
            ? CodecBlock.Display
            : encoderMaximum != null ? null : CodecBlock.ThisPc;

    ///<summary>Why the tile layer cannot be used, or nothing when it can or while the display's offer is still pending.</summary>
    private static TileLayerReason? Bc7Block(StreamPlanInputs inputs)
    {
        // A null offer means the display predates tiles, so that case is reported before any
        // pending check.
        TileOffer? tiles = inputs.Display.Tiles;
        if (tiles == null) return TileLayerReason.NotOffered;
        // While the offer is pending no reason is given, so the menu does not show a block that
        // may soon lift.
        if (tiles.IsPending) return null;

        // A tile session that already failed rules the layer out as firmly as a probe that did,
        // and both are blamed on this computer rather than the link.
        bool failed = inputs.TilesFailed;
        // Computer speed is checked before link speed, so a slow computer is the reason shown even
        // when the link is also too slow; an unknown sustained rate never blocks.
        return failed || TileLayerPolicy.ProbeRulesOut(inputs.TileProbe, null) ? TileLayerReason.ComputerTooSlow
            : inputs.SustainedRate is BitRate sustained && sustained < TileLayerPolicy.LinkFloor ? TileLayerReason.LinkTooSlow
            : null;
    }

    ///<summary>Whether full colour can be offered: allowed, preferred, decodable by the display as uncompressed frames,
    ///and what the tile layer says about it.</summary>
    private static FullColourAvailability Colour(StreamPlanInputs inputs, bool highestAllowed)
        => FullColourAvailability.Evaluate(
            highestAllowed && (inputs.Preference is EncoderPreference.Automatic or EncoderPreference.Lossless)
            && inputs.Display.Format(CodecKind.Raw, PixelLayout.Bgra) != null,
            TileLayerPolicy.ColourBlock(inputs.Preference, inputs.Display.Tiles, StreamPlanner.LayerCapture(inputs) ?? inputs.Display.Panel.SurfacePixelSize, inputs.SustainedRate, inputs.TileProbe, inputs.TilesFailed));
}
