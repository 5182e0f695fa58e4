/*
 * Event record stating that capture was blocked for a session's stream.
 */
namespace ObdaRix.Infrastructure.Engine;

internal sealed record CaptureBlockedEvent(uint Session, uint Stream) : EngineEvent(Session);
