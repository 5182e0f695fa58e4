namespace ObdaRix.Domain;

/// <summary>The part of a recording kept: from <paramref name="Start"/> to <paramref name="End"/>.</summary>
public readonly record struct ClipRange(TimeSpan Start, TimeSpan End)
{
    public TimeSpan Length => End - Start;

    /// <summary>The whole of a recording that lasts <paramref name="duration"/>.</summary>
    public static ClipRange Whole(TimeSpan duration) => new(TimeSpan.Zero, duration);

    /// <summary>Whether the range keeps all of a recording that lasts <paramref name="duration"/>, so nothing is trimmed.</summary>
    public bool Covers(TimeSpan duration) => Start <= TimeSpan.Zero && End >= duration;
}
