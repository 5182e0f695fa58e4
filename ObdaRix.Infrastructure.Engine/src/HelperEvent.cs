/*
 * Event record carrying a session, a stream and an optional failure cause.
 */
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

internal sealed record HelperEvent(
  uint Session,
  uint Stream,
  ConsoleFailureCause? Failure) : EngineEvent(Session);
