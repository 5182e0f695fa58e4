using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Tests.Application;

/// <summary>What a connection test measures and what it recommends, and how a test that cannot finish ends.</summary>
public sealed class SpeedTestTests
{
    /// <summary>
    /// stallEvery 0 measures a link without stalls.
    /// </summary>
    private static Rig Tested(double megabits, int stallEvery = 0, string outcome = "completed")
    {
        var rig = new Rig().Start().Stream();
        rig.Sessions.TestConnection(Rig.Studio);
        rig.MeasureLink(megabits, stallEvery, outcome);
        return rig;
    }

    [Theory]
    [InlineData(900, QualityLevel.High)]
    [InlineData(150, QualityLevel.Medium)]
    [InlineData(15, QualityLevel.Low)]
    public void The_measured_rate_decides_the_recommended_level(double megabits, QualityLevel level)
    {
        var result = Assert.IsType<SpeedTestState.Finished>(Tested(megabits).Row.SpeedTest).Result;

        Assert.Equal(level, result.Recommendation);
        // The measured sustained rate must lie within 5% of the link; at 900 that is 855 to 945
        // megabits per second.
        Assert.InRange(result.Measurement.SustainedRate!.Value.BitsPerSecond, megabits * 0.95e6, megabits * 1.05e6);
    }

    [Theory]
    [InlineData(0, 0, false)]
    [InlineData(25, 10, true)]
    public void Late_clock_echoes_count_as_stalls_and_regular_ones_as_periodic(int stallEvery, int stalls, bool periodic)
    {
        var measured = Assert.IsType<SpeedTestState.Finished>(Tested(900, stallEvery).Row.SpeedTest).Result.Measurement;

        // With stallEvery 25 the test counts 10 stalls, regular enough to be periodic.
        Assert.Equal((stalls, periodic), (measured.StallCount, measured.HasPeriodicStalls));
    }

    [Fact]
    public void A_test_the_display_refuses_fails_as_interrupted_and_keeps_the_stored_figure()
    {
        var rig = Tested(400, outcome: "refused");

        Assert.Equal(new SpeedTestState.Failed(SpeedTestFailure.Interrupted), rig.Row.SpeedTest);
        // A refused test leaves the stored Ethernet measurement as it was.
        Assert.Equal(Rig.Fast, rig.Known.Saved[Rig.Studio].Measurement(LinkKind.Ethernet));
    }

    [Fact]
    public void A_test_cancelled_by_the_person_goes_back_to_the_result_shown_before()
    {
        var rig = new Rig().Start().Stream();
        var before = rig.Row.SpeedTest;

        rig.Sessions.TestConnection(Rig.Studio);
        Assert.IsType<SpeedTestState.Running>(rig.Row.SpeedTest);
        rig.Sessions.CancelSpeedTest(Rig.Studio);

        // Cancelling returns to the state shown before the test, not to a failure.
        Assert.Equal(before, rig.Row.SpeedTest);
    }
}
