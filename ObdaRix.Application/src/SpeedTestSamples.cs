using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What the tv saw while the speed test was running, already
/// gathered: the two clocks and every burst, nothing about how it was measured.
/// </summary>
/// <param name="Probes">The probes, in the order they were sent.</param>
/// <param name="Sustained">The transfer the link reached when nothing was asked of it.</param>
/// <param name="Paced">What it delivers at the picture's own request.</param>
/// <param name="ComputerMinusDisplay">The clocks' offset, the computer's reading minus the display's.</param>
internal sealed record SpeedTestSamples(
    LinkKind Link,
    IReadOnlyList<ProbeEcho> Probes,
    IReadOnlyList<BurstTiming> Sustained,
    IReadOnlyList<BurstTiming> Paced,
    long ComputerMinusDisplay,
    TimeSpan Duration,
    DateTimeOffset MeasuredAt);
