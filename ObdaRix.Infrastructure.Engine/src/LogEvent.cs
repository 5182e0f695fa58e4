/*
 * Engine log record; it always uses session 0 as its base session.
 */
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

internal sealed record LogEvent(LogLevel Level, string Text) : EngineEvent(0);
