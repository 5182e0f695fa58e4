namespace ObdaRix.Domain;

/// <summary>The number of frames captured each second.</summary>
public readonly record struct FrameRate(int FramesPerSecond) : IComparable<FrameRate>
{
    /// <summary>Whether this describes a rate at which frames can actually be delivered.</summary>
    public bool IsValid => FramesPerSecond > 0;

    /// <inheritdoc />
    public int CompareTo(FrameRate other) => FramesPerSecond.CompareTo(other.FramesPerSecond);

    /// <summary>Whether the left rate is lower than the right.</summary>
    public static bool operator <(FrameRate left, FrameRate right) => left.CompareTo(right) < 0;

    /// <summary>Whether the left rate is higher than the right.</summary>
    public static bool operator >(FrameRate left, FrameRate right) => left.CompareTo(right) > 0;

    /// <summary>Whether the left rate is lower than or equal to the right.</summary>
    public static bool operator <=(FrameRate left, FrameRate right) => left.CompareTo(right) <= 0;

    /// <summary>Whether the left rate is higher than or equal to the right.</summary>
    public static bool operator >=(FrameRate left, FrameRate right) => left.CompareTo(right) >= 0;
}
