namespace ObdaRix.Application;

using ObdaRix.Domain;
using ObdaRix.Wire;

/// <summary>The displays being streamed and whether the console is shown, optionally naming the computer.</summary>
public sealed record ConsoleShowing(IReadOnlyList<ConsoleDisplay> Streaming, bool ShowsConsole, InstallationId? Computer = null) : ConsoleMessage;

/// <summary>
/// Publishes a computer's displays, its primary display, its entitlement (none while signed out or unverified) and whether it shows the sign-in screen.
/// </summary>
public sealed record ConsolePublish(InstallationId Computer, IReadOnlyList<ConsoleDisplay> Displays, InstallationId? PrimaryDisplay, SignedEntitlement? Entitlement, bool ShowsSignInScreen) : ConsoleMessage
{
    /// <summary>Builds the record for the given owner; the recorded computer defaults to this one.</summary>
    public ConsoleRecord RecordOf(string ownerSid, InstallationId? recorded = null)
        => new(ownerSid, recorded ?? Computer, Displays, PrimaryDisplay, Entitlement, ShowsSignInScreen);
}

/// <summary>Takes a display, optionally to give it back.</summary>
public sealed record ConsoleTake(InstallationId Display, bool GivesBack = false) : ConsoleMessage;

/// <summary>A display was released.</summary>
public sealed record ConsoleReleased(InstallationId Display) : ConsoleMessage;

/// <summary>Hands over the console, naming the displays concerned.</summary>
public sealed record ConsoleHand(IReadOnlyList<InstallationId> Displays) : ConsoleMessage;

/// <summary>Shutting down.</summary>
public sealed record ConsoleShutdown : ConsoleMessage;

/// <summary>Time shown and the failures seen.</summary>
public sealed record ConsoleCounters(TimeSpan TimeShown, IReadOnlyList<ConsoleFailureCause> Failures)
{
    /// <summary>
    /// A shared empty instance: zero time shown and no failures. Being a record, it compares equal
    /// by value to any other counters built from zero and an empty list only if the list references
    /// match, since the Failures list is compared by reference, not by content.
    /// </summary>
    public static ConsoleCounters None { get; } = new(TimeSpan.Zero, []);
}
