namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>The console's client process: its id, session and user SID.</summary>
public sealed record ConsoleClient(int Id, int Session, string UserSid);

/// <summary>
/// Who holds the console — as a question over tracked facts, answered afresh each time it is
/// asked.
/// </summary>
public static class ConsoleOwnership
{
    /// <summary>
    /// Nobody while shutting down; Settling while no session holds the console; the App when one of
    /// its sessions holds it; Nobody when a signed-in, unlocked user is present and the app came;
    /// the Host otherwise.
    /// </summary>
    public static ConsoleTurn Turn(ConsoleState console, IReadOnlyCollection<int> appSessions, bool appCame, bool isShuttingDown)
        => isShuttingDown
            ? ConsoleTurn.Nobody
            : console.Session is not { } holding
                ? ConsoleTurn.Settling
                : appSessions.Contains(holding)
                    ? ConsoleTurn.App
                    : console.User is not null && !console.IsLocked && appCame
                        ? ConsoleTurn.Nobody
                        : ConsoleTurn.Host;
}
