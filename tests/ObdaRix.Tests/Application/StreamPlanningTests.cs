using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>How the picture for a display is planned: the codec and raster, and whether a BC7 tile layer rides on it,
/// as they reach the engine's stream.</summary>
public sealed class StreamPlanningTests
{
    private static readonly FormatOffer Hevc = new("hevc", "bgra", HardwareDecode: true);
    private static readonly FormatOffer H264 = new("h264", "bgra", HardwareDecode: true);
    private static readonly FormatOffer Tiles = new("bc7", "bc7Blocks", Layer: true, Full: true, ComposeRate: 60);
    private static readonly TileEncoderProbeAnswer Quick = new TileEncoderProbeAnswer.Measured(
        new(TimeSpan.FromMilliseconds(1), TimeSpan.FromMilliseconds(2), TimeSpan.FromMilliseconds(20)));

    private static Rig Streaming(FormatOffer[] offers, Action<Rig>? before = null, double megabits = 900)
    {
        var rig = new Rig(measured: false);
        rig.Known.Save(new KnownDisplay(Rig.Studio, "Studio", false, [Rig.Fast with
            { SustainedRate = BitRate.MegabitsPerSecond(megabits), BurstRate = BitRate.MegabitsPerSecond(megabits) }]));
        rig.Offers = offers;
        rig.Start();
        before?.Invoke(rig);
        rig.Clock.Advance(TimeSpan.Zero);
        rig.Stream();
        return rig;
    }

    public static TheoryData<FormatOffer[], EncoderPreference, CodecKind?, CodecKind> Codecs => new()
    {
        { [Hevc, H264], EncoderPreference.Automatic, null, CodecKind.Hevc },
        { [H264], EncoderPreference.Automatic, null, CodecKind.H264 },
        { [Hevc, H264], EncoderPreference.H264, null, CodecKind.H264 },
        { [Hevc, H264], EncoderPreference.Automatic, CodecKind.Hevc, CodecKind.H264 },
    };

    [Theory]
    [MemberData(nameof(Codecs))]
    public void The_picture_takes_the_preferred_codec_the_display_decodes_and_steps_down_when_the_engine_refuses_it(
        FormatOffer[] offers, EncoderPreference preference, CodecKind? refused, CodecKind codec)
    {
        var rig = Streaming(offers, rig =>
        {
            rig.Sessions.ChooseEncoder(Rig.Studio, preference);
            if (refused is { } failing) rig.Engine.Refused.Add(failing);
        });

        Assert.Equal((codec, new PixelSize(2560, 1600)), (rig.Picture.Codec, rig.Picture.Size));
    }

    [Theory]
    [InlineData(900, "high")]
    [InlineData(15, "low")]
    public void The_measured_link_sets_the_level_and_the_picture_stays_within_its_rate(double megabits, string level)
    {
        var rig = Streaming([Hevc], megabits: megabits);

        Assert.Equal(level, rig.Engine.SentOf<StreamAnnouncement>().Last().Quality);
        Assert.True(rig.Picture.BitRate!.Value.BitsPerSecond < megabits * 1e6);
    }

    [Theory]
    [InlineData("hevc", "nv12VideoRange", SessionFailure.EncoderUnavailable)]
    [InlineData("av1", "bgra", SessionFailure.NoUsableStreamFormat)]
    public void A_display_offering_no_format_this_PC_can_send_fails_to_start(string codec, string layout, SessionFailure failure)
    {
        var rig = new Rig { Offers = [new FormatOffer(codec, layout)] }.Start();
        rig.Find();
        rig.Answer();

        Assert.Empty(rig.Engine.Streams);
        Assert.Equal(new IdleReason.StartFailed(failure), rig.Idle);
    }

    public static TheoryData<FormatOffer[], TileEncoderProbeAnswer, double, bool, TileMode, TileLayerReason, bool> Layers => new()
    {
        { [Hevc], Quick, 900, false, TileMode.None, TileLayerReason.NotOffered, true },
        { [Hevc, Tiles], new TileEncoderProbeAnswer.Unsupported(), 900, false, TileMode.None, TileLayerReason.ComputerTooSlow, true },
        { [Hevc, Tiles], Quick, 10, false, TileMode.None, TileLayerReason.LinkTooSlow, true },
        { [Hevc, Tiles], Quick, 900, false, TileMode.None, TileLayerReason.RasterNotLimited, false },
        { [Hevc, Tiles], Quick, 900, true, TileMode.OverlayYielding, TileLayerReason.FullColour, false },
    };

    [Theory]
    [MemberData(nameof(Layers))]
    public void The_tile_layer_rides_on_the_picture_only_where_the_display_the_link_and_this_PC_allow_it(
        FormatOffer[] offers, TileEncoderProbeAnswer probe, double megabits, bool fullColour, TileMode mode, TileLayerReason reason, bool limitsBc7Pick)
    {
        var rig = Streaming(offers, rig =>
        {
            rig.Engine.Probe = probe;
            rig.Sessions.ChooseFullColour(Rig.Studio, fullColour);
        }, megabits);

        Assert.Equal(mode, rig.Picture.Tiles);
        Assert.Equal(reason, rig.Row.EncoderOutcome!.Reason);
        Assert.Equal(limitsBc7Pick, rig.Row.EncoderOutcome.LimitsBc7Pick);
    }

    [Fact]
    public void A_display_without_hardware_video_decode_that_composes_a_full_change_in_time_gets_the_full_tile_layer()
    {
        var rig = Streaming([new FormatOffer("hevc", "bgra"), Tiles with { ComposeRate = 400_000_000 }], rig => rig.Engine.Probe = Quick);

        Assert.Equal(TileMode.OverlaySkip, rig.Picture.Tiles);
        Assert.Equal(TileLayerReason.Adopted, rig.Row.EncoderOutcome!.Reason);
    }
}
