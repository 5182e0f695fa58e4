/*
 * Reports a speed test's send outcome and each burst's monotonic start time.
 */
namespace ObdaRix.Application;

using ObdaRix.Domain;

public sealed record SpeedTestSent(
    int Test,
    SpeedTestSendOutcome Outcome,
    IReadOnlyList<MonotonicInstant> BurstStarts);
