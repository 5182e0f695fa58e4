/*
 * Closed three-case result type; the private constructor limits subtypes to the nested records.
 */
namespace ObdaRix.Application;

public abstract record ManageOutcome {
  private ManageOutcome() { }

  public sealed record SignedOut(int? DeviceLimit) : ManageOutcome;
  public sealed record Unavailable(bool IsOffline) : ManageOutcome;
  public sealed record Opened : ManageOutcome;
}
