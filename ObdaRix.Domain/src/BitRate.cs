namespace ObdaRix.Domain;

/// <summary>An encoder's target rate, in bits per second.</summary>
public readonly record struct BitRate(long BitsPerSecond) : IComparable<BitRate>
{
    /// <summary>No data at all.</summary>
    public static readonly BitRate Zero = new(0);

    /// <summary>A rate given in megabits per second.</summary>
    public static BitRate MegabitsPerSecond(double value) => new(Saturation.ToInt64(value * 1_000_000));

    /// <summary>The magnitude in megabits per second, for messages a person will read.</summary>
    public double Megabits => BitsPerSecond / 1_000_000.0;

    /// <summary>A rate given in gigabits per second.</summary>
    public static BitRate GigabitsPerSecond(double value) => new(Saturation.ToInt64(value * 1_000_000_000));

    /// <inheritdoc />
    public int CompareTo(BitRate other) => BitsPerSecond.CompareTo(other.BitsPerSecond);

    /// <summary>The lower of two rates.</summary>
    public static BitRate Min(BitRate left, BitRate right) => left <= right ? left : right;

    /// <summary>Whether the left rate is lower than the right.</summary>
    public static bool operator <(BitRate left, BitRate right) => left.CompareTo(right) < 0;

    /// <summary>Whether the left rate is higher than the right.</summary>
    public static bool operator >(BitRate left, BitRate right) => left.CompareTo(right) > 0;

    /// <summary>Whether the left rate is lower than or equal to the right.</summary>
    public static bool operator <=(BitRate left, BitRate right) => left.CompareTo(right) <= 0;

    /// <summary>Whether the left rate is higher than or equal to the right.</summary>
    public static bool operator >=(BitRate left, BitRate right) => left.CompareTo(right) >= 0;
}
