/*
 * Parameters for one speed test's bursts: count, size, spacing, frame limit.
 */
namespace ObdaRix.Application;

public sealed record SpeedTestPlan(
    int Test,
    int Bursts,
    int BurstBytes,
    TimeSpan Spacing,
    uint FrameLimit);
