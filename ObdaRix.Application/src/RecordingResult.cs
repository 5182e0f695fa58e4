/*
 * Holds a recording's outcome: file, duration, size, and optional failure text.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed record RecordingResult(string? File, TimeSpan Duration, ByteCount Size, string? Failure);
