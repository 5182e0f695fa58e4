/*
 * Records for the console protocol: the display side attaches with its version, and
 * ConsoleAttached answers with streaming displays, counters, console visibility and optionally the
 * computer.
 */
using ObdaRix.Domain;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRix.Application;

public abstract record ConsoleMessage
{
	public const int ProtocolVersion = 4;
}

/// The bootstrap the Display App opens its side with.
public sealed record ConsoleAttach(int Version) : ConsoleMessage;

public sealed record ConsoleAttached(
	int Version,
	IReadOnlyList<ConsoleDisplay> Streaming,
	ConsoleCounters Counters,
	bool ShowsConsole,
	InstallationId? Computer = null) : ConsoleMessage;
