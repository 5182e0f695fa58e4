namespace ObdaRix.Presentation;

using ObdaRix.Application;
using ObdaRix.Domain;

/// <summary>
/// The things a display's smoothness can be asked to do, each handed on to the sessions.
/// </summary>
/// <param name="Check">Begins a check of the display.</param>
/// <param name="Stop">Stops the check, with a reading or null.</param>
/// <param name="PatternShown">The computer showing the pattern it was sent.</param>
/// <param name="PatternUnavailable">The computer having no screen to show it on.</param>
/// <param name="Share">Shares the display's result.</param>
/// <param name="Answer">Answers the question whether to share it.</param>
public sealed record SmoothnessActions(
    Action<InstallationId> Check,
    Action<InstallationId, int?> Stop,
    Action<InstallationId, int> PatternShown,
    Action<InstallationId, int> PatternUnavailable,
    Func<InstallationId, Task> Share,
    Func<InstallationId, bool, Task> Answer)
{
    /// <param name="sessions">The sessions this drives.</param>
    /// <returns>The actions for them.</returns>
    public static SmoothnessActions Of(ComputerSessions sessions) => new(
        sessions.CheckSmoothness,
        sessions.StopSmoothnessCheck,
        sessions.SmoothnessPatternShown,
        sessions.SmoothnessPatternUnavailable,
        sessions.ShareSmoothnessResult,
        sessions.AnswerSmoothnessShare);
}
