namespace ObdaRix.Domain;

/// <summary>
/// Why the phone is showing the idle screen ("waiting for another device") rather than something about the practice itself.
/// The device's <see cref="SessionState"/> says where the app is, not what that waiting means for the page — and the two
/// had been collapsed into one boolean, which is why a start that had been answered "no" just restarted the hunt: the
/// failure framing exists to stop exactly that.
/// </summary>
public abstract record IdleReason
{
    /// <summary>
    /// The private constructor closes the hierarchy: only the nested records can derive, so a
    /// switch over these five cases covers every reason the phone can be idle.
    /// </summary>
    private IdleReason()
    {
    }

    /// <summary>The app has not been started in this run — the first search, whose result is framed as a start, not a failure.</summary>
    public sealed record NotStarted : IdleReason;

    /// <summary>A session from this run is over — it ended by itself, or the user let it go; nothing went wrong.</summary>
    public sealed record Ended(SessionEndCause Cause) : IdleReason;

    /// <summary>Every neighbor was asked and none had the practice — a start that did not happen, told plainly and kept in the hunt.</summary>
    public sealed record NotFound : IdleReason;

    /// <summary>The start was answered a definite "no": framed as a failure that stands still (<see cref="SessionFailure"/>), not as a hunt.</summary>
    public sealed record StartFailed(SessionFailure Failure) : IdleReason;

    /// <summary>The neighbor is running something this phone cannot share with — only an update of the app helps.</summary>
    public sealed record Incompatible(UpdateRequirement Requirement) : IdleReason;
}
