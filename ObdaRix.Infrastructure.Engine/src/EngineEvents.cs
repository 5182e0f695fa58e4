using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>One engine event, already in application terms — the router forwards these to the session's IConnectionListener, never to the engine handle.</summary>
internal abstract record EngineEvent(uint Session);

/// <summary>
/// Raised once a session's control channel opens, carrying what the open reported.
/// </summary>
internal sealed record ControlOpenedEvent(uint Session, ControlOpened Opened) : EngineEvent(Session);

/// <summary>
/// Body holds the message bytes as a separate array, since the native buffer is not kept.
/// </summary>
internal sealed record ControlMessageEvent(
    uint Session,
    ushort Kind,
    byte[] Body,
    MonotonicInstant ReceivedAt) : EngineEvent(Session);

/// <summary>
/// Pairs with the drain watch set in HasQueued for the same session.
/// </summary>
internal sealed record ControlDrainedEvent(uint Session) : EngineEvent(Session);
