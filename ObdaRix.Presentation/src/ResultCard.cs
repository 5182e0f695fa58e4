namespace ObdaRix.Presentation;

/// <summary>
/// What the part about smoothness tells the grid: the words a result is read as
/// and whether the test may be started - every call already made, in the
/// application layer's <c>DisplaySmoothness</c> and the domain's
/// <c>SmoothnessPolicy</c>.
/// </summary>
/// <param name="Title">The verdict, or what stopped instead of one, or "Not tested yet".</param>
/// <param name="Detail">The reading and the time of the verdict, or its one sentence instead, or what blocks the test.</param>
/// <param name="Hint">One suggestion about this result, or <c>null</c>.</param>
/// <param name="IsWarning"><c>true</c> for the card of a verdict that did not hold.</param>
/// <param name="IsRunning"><c>true</c> when the progress bar is the one that shows.</param>
/// <param name="Progress">How far it has got, in 0–1, or <c>null</c> for the indeterminate bar.</param>
public sealed record ResultCard(
    string Title,
    string Detail,
    string? Hint,
    bool IsWarning,
    bool IsRunning,
    double? Progress);
