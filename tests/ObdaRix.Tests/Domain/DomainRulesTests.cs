using System.Drawing;
using ObdaRix.Domain;
using Adjusted = ObdaRix.Domain.QualityAdjustment;
using Pref = ObdaRix.Domain.EncoderPreference;
using Level = ObdaRix.Domain.QualityLevel;
using Raw = ObdaRix.Domain.RawQualification;

namespace ObdaRix.Tests.Domain;

/// <summary>Domain rules the display sessions rest on that no use-case test reaches.</summary>
public sealed class DomainRulesTests
{
    // A row gives -1 for none.
    private static T? Or<T>(int value) where T : struct, Enum => value < 0 ? null : (T)(object)value;

    [Theory]
    [InlineData(false, Raw.Confirmed, QualityRestriction.DisplayCannotDecode, false)]
    [InlineData(true, Raw.MeasuredBelowRawRate, QualityRestriction.LinkTooSlowForLossless, false)]
    [InlineData(true, Raw.FailedInSession, QualityRestriction.RawFailedInSession, false)]
    [InlineData(true, Raw.FailedWithDisplay, QualityRestriction.RawFailedWithDisplay, false)]
    [InlineData(true, Raw.ConfirmedBelowRawRate, null, true)]
    [InlineData(true, Raw.Confirmed, null, false)]
    public void Lossless_is_held_back_by_the_display_then_the_link_and_noted_when_confirmed_below_raw_rate(
        bool decodesRaw, Raw raw, QualityRestriction? restriction, bool slowerNote)
    {
        // The display check comes before the link check: a display that cannot decode raw is
        // reported even when the link is confirmed.
        var resolved = QualitySelectionPolicy.Select(new(QualityChoice.Recommended, Level.High, raw, decodesRaw, true));

        Assert.Equal(restriction, resolved.LosslessAvailability.Restriction);
        Assert.Equal(slowerNote ? QualityNote.LinkMeasuredSlower : null, resolved.LosslessNote);
    }

    [Theory]
    // An unconfirmed lossless level is offered but neither delivered nor suggested.
    [InlineData(Level.Low, Raw.Unconfirmed, Pref.Automatic, Level.Low, false, typeof(Adjusted.Unchanged))]
    [InlineData(Level.Low, Raw.Confirmed, Pref.Automatic, Level.Low, true, typeof(Adjusted.Unchanged))]
    [InlineData(Level.Highest, Raw.Unconfirmed, Pref.Automatic, Level.High, false, typeof(Adjusted.AwaitingSpeedTest))]
    // Lossless raises a deliverable request; any other preference caps it at High.
    [InlineData(Level.Medium, Raw.Confirmed, Pref.Lossless, Level.Highest, true, typeof(Adjusted.RaisedForLossless))]
    [InlineData(Level.Highest, Raw.Confirmed, Pref.Hevc, Level.High, false, typeof(Adjusted.LimitedToCompressed))]
    public void The_offer_ignores_link_confirmation_while_delivery_and_suggestion_need_it(
        Level chosen, Raw raw, Pref preference, Level effective, bool suggested, Type adjustment)
    {
        var resolved = QualitySelectionPolicy.Select(new(QualityChoice.Level(chosen), Level.Highest, raw, true, true, preference));

        Assert.Equal(Level.Highest, resolved.Recommended);
        Assert.Equal(effective, resolved.Effective);
        Assert.Equal(suggested ? new QualitySuggestion.UseRecommended(Level.Highest) : null, resolved.Suggestion);
        Assert.IsType(adjustment, resolved.Adjustment);
    }

    public static TheoryData<bool, bool, PreferredLinkClass, LinkKind[]> Orders => new()
    {
        { true, true, PreferredLinkClass.Automatic, [LinkKind.Thunderbolt, LinkKind.DeviceCable, LinkKind.Ethernet, LinkKind.UsbNetwork, LinkKind.Wifi] },
        { true, true, PreferredLinkClass.Wifi, [LinkKind.Wifi, LinkKind.Thunderbolt, LinkKind.DeviceCable, LinkKind.Ethernet, LinkKind.UsbNetwork] },
        { true, true, PreferredLinkClass.Network, [LinkKind.DeviceCable, LinkKind.Ethernet, LinkKind.Wifi] },
        { false, false, PreferredLinkClass.Ethernet, [LinkKind.DeviceCable, LinkKind.Thunderbolt, LinkKind.UsbNetwork] },
    };

    /// <summary>
    /// Each row gives the whole order, so both a reordering and a dropped or added kind fail the
    /// test.
    /// </summary>
    [Theory]
    [MemberData(nameof(Orders))]
    public void Candidates_put_the_named_class_first_and_drop_what_the_preferences_rule_out(
        bool thunderbolt, bool network, PreferredLinkClass named, LinkKind[] order) =>
        Assert.Equal(order, new LinkPreferences(thunderbolt, network, named).CandidateOrder);

    /// <summary>
    /// Unknown from either end wins, so an unknown peer never yields a known kind.
    /// </summary>
    [Theory]
    [InlineData(LinkKind.Wifi, LinkKind.UsbNetwork, LinkKind.UsbNetwork)]
    [InlineData(LinkKind.Ethernet, LinkKind.Thunderbolt, LinkKind.Thunderbolt)]
    [InlineData(LinkKind.Ethernet, LinkKind.Unknown, LinkKind.Unknown)]
    public void Both_ends_agree_on_the_lower_kind_in_declaration_order(LinkKind local, LinkKind peer, LinkKind agreed) =>
        Assert.Equal(agreed, LinkChoicePolicy.AgreedKind(local, peer));

    private static SlowdownSample Delays(int median, int p95) => new(60, 0, TimeSpan.FromMilliseconds(median), TimeSpan.FromMilliseconds(p95), false);

    /// <summary>
    /// With a 16 ms median and 33 ms p95, High offers Medium. An 8/45 spread reads as stalls and
    /// offers nothing. Low has no level below it, and Highest is never offered a step down.
    /// </summary>
    [Theory]
    [InlineData(Level.High, 16, 33, (int)Level.Medium, false)]
    [InlineData(Level.High, 8, 45, -1, true)]
    [InlineData(Level.Low, 16, 33, -1, false)]
    [InlineData(Level.Highest, 16, 33, -1, false)]
    public void Risen_delays_offer_one_level_down_only_for_congestion_and_only_below_lossless(
        Level level, int median, int p95, int offered, bool stalls)
    {
        var detector = new SlowdownDetector(level, LinkKind.Wifi);
        // Three calm samples set the baseline before three risen ones.
        for (var i = 0; i < 3; i++) detector.Observe(Delays(5, 12));
        for (var i = 0; i < 3; i++) detector.Observe(Delays(median, p95));

        Assert.Equal(Or<Level>(offered) is { } lower ? new QualitySuggestion.SwitchDown(lower) : null, detector.Suggestion);
        Assert.Equal(stalls, detector.SeesStalls);
    }

    [Fact]
    public void Congestion_must_be_sustained_and_only_sustained_calm_ends_it()
    {
        var detector = new SlowdownDetector(Level.High, LinkKind.Wifi);
        SlowdownSample busy = new(30, 10, null, null, false), sparse = new(5, 0, null, null, false);
        QualitySuggestion offer = new QualitySuggestion.SwitchDown(Level.Medium);

        // Three busy samples start the offer; the sparse one between them neither counts nor
        // breaks the run. It lasts through two calm samples and ends on the third.
        Assert.Equal(new QualitySuggestion?[] { null, null, null, offer, offer, offer, null },
            new[] { busy, busy, sparse, busy, Delays(5, 12), Delays(5, 12), Delays(5, 12) }.Select(detector.Observe));
    }

    [Fact]
    public void Pixelation_tiles_from_the_clipped_area_and_paints_each_block_its_opaque_average()
    {
        byte[] pixels = [1, 1, 1, 9, 10, 20, 30, 0, 30, 40, 50, 0, 7, 8, 9, 0];

        // The rectangle is clipped to the 4 by 1 image, so pixel 0 is left alone. Pixels 1 and 2
        // form one block painted with their average, for example (10 + 30) / 2 = 20. Pixel 3 is a
        // block of its own. Alpha becomes 255 in every painted block.
        Pixelation.Apply(pixels, 4, 1, 16, new Rectangle(1, 0, 10, 3), block: 2);

        Assert.Equal(new byte[] { 1, 1, 1, 9, 20, 30, 40, 255, 20, 30, 40, 255, 7, 8, 9, 255 }, pixels);
    }

    /// <summary>
    /// The reach is 5. On a 6 by 6 rectangle, the point (3, 0) is within reach of the top edge and
    /// of both top corners, and the corner wins.
    /// </summary>
    [Theory]
    [InlineData(100, 50, 2, 3, (int)SelectionHandle.TopLeft)]
    [InlineData(100, 50, 50, 48, (int)SelectionHandle.Bottom)]
    [InlineData(100, 50, 50, 25, -1)]
    [InlineData(6, 6, 3, 0, (int)SelectionHandle.TopLeft)]
    public void A_handle_is_grabbed_within_reach_and_corners_win_a_shared_point(double width, double height, double x, double y, int handle) =>
        Assert.Equal(Or<SelectionHandle>(handle), SelectionGeometry.HandleAt(new ScreenRect(0, 0, width, height), new ScreenPoint(x, y), 5));

    [Fact]
    public void A_member_joins_an_open_batch_holding_its_folder_and_is_refused_once_the_batch_is_cancelled()
    {
        var batches = new FileTransferBatches();
        MonotonicInstant t0 = new(0), later = t0 + FileTransferBatches.Linger + TimeSpan.FromSeconds(1);
        batches.Open(7, "Photos", ["a", "b"], new FileTransferPriority(new FileTransferDefault()), t0);

        // The folder's items are matched regardless of case, and extra items do not stop the join.
        Assert.Equal(new FileTransferMembership(7, false), batches.Join(["A", "B", "c"], t0));
        // A set that lacks one of the batch's items joins nothing.
        Assert.Equal(new FileTransferMembership(), batches.Join(["a"], t0));
        Assert.True(batches.Cancel(7, t0));
        Assert.False(batches.Cancel(7, t0));
        // After a cancel the same set is refused. Once Linger has passed, the cancelled batch is
        // forgotten and the set joins nothing.
        Assert.Equal(new FileTransferMembership(null, true), batches.Join(["a", "b"], t0));
        Assert.Equal(new FileTransferMembership(), batches.Join(["a", "b"], later));
    }

    [Theory]
    [InlineData(0, -0.2, (int)DesktopGestureAction.MissionControl)]
    [InlineData(0.05, 0.2, (int)DesktopGestureAction.AppWindows)]
    [InlineData(-0.2, 0.05, (int)DesktopGestureAction.SpaceLeft)]
    [InlineData(0.15, 0.1, -1)]
    public void Three_fingers_swipe_once_vertical_first_until_they_lift(double dx, double dy, int action)
    {
        var swipe = new TouchpadSwipe();
        TouchpadContact[] At(double x, double y) => [new(x, y), new(x + 0.1, y), new(x, y + 0.1)];

        swipe.Read(At(0.5, 0.5));
        Assert.Equal(Or<DesktopGestureAction>(action), swipe.Read(At(0.5 + dx, 0.5 + dy)));
        // A further move before the fingers lift yields nothing, so one swipe gives at most one
        // action.
        Assert.Null(swipe.Read(At(0.5 + 2 * dx, 0.5 + 2 * dy)));
    }

    [Theory]
    [InlineData(Level.Low, CodecKind.Hevc, false, 0, 30, 0)]
    [InlineData(Level.Low, CodecKind.Hevc, true, 150, 30, 30)]
    [InlineData(Level.High, CodecKind.Hevc, false, 50, 1, 40)]
    [InlineData(Level.Medium, CodecKind.H264, false, 0, 30, 0)]
    [InlineData(Level.Medium, CodecKind.H264, true, 50, 100, 40)]
    [InlineData(Level.Highest, CodecKind.Hevc, true, 0, 30, 0)]
    public void Stills_refine_per_level_and_codec_at_four_times_the_stream_rate_within_a_valid_limit(
        Level level, CodecKind codec, bool fullRaster, int pauseMs, int limitMbit, int rateMbit)
    {
        // The stream runs at 10 Mbit/s, so a refinement runs at 4 × 10 = 40 Mbit/s. A limit of 30
        // holds it at 30, while a limit of 1 is not applied.
        var refinement = StillRefinement.Of(level, codec, fullRaster, BitRate.MegabitsPerSecond(10), BitRate.MegabitsPerSecond(limitMbit));

        Assert.Equal(pauseMs == 0 ? null : TimeSpan.FromMilliseconds(pauseMs), refinement?.Stillness);
        Assert.Equal(rateMbit == 0 ? null : BitRate.MegabitsPerSecond(rateMbit), refinement?.BitRate);
    }
}
