using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// How the presenter describes the test as it runs. `Running` carries how far
/// the test has got and, once it has moved, the rate it is reaching — a
/// nullable rate rather than a sentinel so "not measured yet" can never be
/// read as zero bandwidth.
/// </summary>
public abstract record SpeedTestState
{
  public sealed record NotTested : SpeedTestState;

  /// <summary>
  /// A new Running state starts at no progress and with no rate yet.
  /// </summary>
  public sealed record Running(double Fraction = 0, BitRate? LiveRate = null) : SpeedTestState;

  public sealed record Finished(SpeedTestResult Result) : SpeedTestState;

  public sealed record Failed(SpeedTestFailure Failure) : SpeedTestState;

  /// <summary>
  /// The private constructor means only the nested records can derive from this type, so the four
  /// states below are the only states there can be.
  /// </summary>
  private SpeedTestState()
  {
  }

  public bool IsRunning => this is Running;
}
