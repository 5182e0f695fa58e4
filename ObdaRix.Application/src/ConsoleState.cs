using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The state of the Windows console: the desktop shown on the monitor and in
/// front of the mouse and keyboard, with the session number and the user on it
/// when they are known.
/// </summary>
public readonly partial record struct ConsoleState(
    bool IsLocked,
    bool IsElsewhere,
    bool IsDisplayOff,
    int? Session = null,
    ConsoleUser? User = null,
    bool IsSigningOut = false);

/// <summary>
/// Sid names the user; OnConsoleSince uses a monotonic instant, so wall-clock changes do not move
/// it.
/// </summary>
public sealed record ConsoleUser(string Sid, MonotonicInstant OnConsoleSince);
