/*
 * Event record reporting a finished speed test and what it sent.
 */
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

internal sealed record SpeedTestDoneEvent(
  uint Session,
  SpeedTestSent Sent) : EngineEvent(Session);
