namespace ObdaRix.Domain;

/// <summary>
/// What a check reports about itself: not checked yet, running with its
/// progress, finished with its answer, or interrupted.
/// </summary>
public abstract record SmoothnessCheckState
{
    /// <summary>
    /// The private constructor keeps the nested records as the only states, so a switch over them
    /// covers every case.
    /// </summary>
    private SmoothnessCheckState()
    {
    }

    /// <summary>The check is running and has reported no frames yet.</summary>
    public sealed record NotCheckedState() : SmoothnessCheckState();

    /// <summary>The check is running, with whatever it has reported so far.</summary>
    public sealed record Running(SmoothnessCheckProgress Progress) : SmoothnessCheckState;

    /// <summary>
    /// The finished measurement's answer, with the identity of the
    /// <see cref="FinishedSmoothness"/> it was made from.
    /// </summary>
    public sealed record Finished(SmoothnessResult Result, Guid ResultId) : SmoothnessCheckState;

    /// <summary>The check was ended on its way.</summary>
    public sealed record Interrupted(SmoothnessInterruption Interruption) : SmoothnessCheckState;

    /// <summary>
    /// A single shared instance, so records compare equal to it by value and no read allocates a
    /// fresh one.
    /// </summary>
    public static readonly SmoothnessCheckState NotChecked = new NotCheckedState();
}
