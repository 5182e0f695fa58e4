namespace ObdaRix.Domain;

/// <summary>
/// How a link should be chosen: dial an interface, wait, or report it unavailable.
/// </summary>
public abstract record LinkChoice
{
    /// <summary>
    /// The private constructor keeps derivation to the nested records, so a switch over Dial, Wait
    /// and Unavailable covers every possible choice.
    /// </summary>
    private LinkChoice() { }

    public sealed record Dial(LinkInterface Interface) : LinkChoice;

    public sealed record Wait(MonotonicInstant Until) : LinkChoice;

    public sealed record Unavailable(LinkUnavailability Reason) : LinkChoice;
}

/// <summary>
/// What to do after reviewing a link: stay, move, measure an interface, or leave.
/// </summary>
public abstract record LinkReview
{
    /// <summary>
    /// The private constructor closes the hierarchy to these four nested reviews.
    /// </summary>
    private LinkReview() { }

    public sealed record Stay : LinkReview;

    public sealed record Move(LinkInterface To) : LinkReview;

    public sealed record Measure(LinkInterface Interface) : LinkReview;

    public sealed record Leave : LinkReview;
}
