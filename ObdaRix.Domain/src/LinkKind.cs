namespace ObdaRix.Domain;

/// <summary>
/// What the session's transport operates over.
/// </summary>
/// <remarks>
/// Append-only.
/// </remarks>
public enum LinkKind
{
    /// <summary>
    /// Declaration order is meaningful: LinkKinds.Min compares by it, so new kinds go at the end
    /// and existing ones keep their place.
    /// </summary>
    Unknown,
    /// <summary>
    /// UsbNetwork and Thunderbolt are the two kinds IsCableBetweenComputers accepts.
    /// </summary>
    UsbNetwork,
    Thunderbolt,
    Ethernet,
    Wifi,
    /// <summary>
    /// DeviceCable counts as a cable but not as a cable between two computers, so the Network
    /// preference does not refuse it.
    /// </summary>
    DeviceCable,
}

/// <summary>
/// Readings of <see cref="LinkKind"/>: the enum declares its values; every behavior over
/// them lives here.
/// </summary>
public static class LinkKinds
{
    /// <summary>
    /// Whether this kind positively identifies the link. <see cref="LinkKind.Unknown"/>
    /// does not: gates admit by positive identification.
    /// </summary>
    public static bool IsPositivelyIdentified(this LinkKind kind) => kind != LinkKind.Unknown;

    /// <summary>
    /// Whether this kind identifies a cable: a cable between two computers
    /// (<see cref="IsCableBetweenComputers"/>) or a cable from a computer to a device.
    /// </summary>
    public static bool IsCable(this LinkKind kind) => kind.IsCableBetweenComputers() || kind == LinkKind.DeviceCable;

    /// <summary>
    /// Which kinds name a cable between two computers: UsbNetwork and Thunderbolt.
    /// Ethernet, Wifi, <see cref="LinkKind.DeviceCable"/>, and Unknown name none.
    /// </summary>
    public static bool IsCableBetweenComputers(this LinkKind kind) =>
        kind == LinkKind.UsbNetwork || kind == LinkKind.Thunderbolt;

    /// <summary>
    /// The lower of two kinds in declaration order.
    /// </summary>
    public static LinkKind Min(LinkKind left, LinkKind right) => left <= right ? left : right;
}

/// <summary>
/// Readings of the host's preferred link class.
/// </summary>
public static class PreferredLinkClasses
{
    /// <summary>The kind this preference prefers, if it prefers a kind at all.</summary>
    public static LinkKind? LinkKind(this PreferredLinkClass preferred) => preferred switch
    {
        ObdaRix.Domain.PreferredLinkClass.Thunderbolt => ObdaRix.Domain.LinkKind.Thunderbolt,
        ObdaRix.Domain.PreferredLinkClass.Ethernet => ObdaRix.Domain.LinkKind.Ethernet,
        ObdaRix.Domain.PreferredLinkClass.Wifi => ObdaRix.Domain.LinkKind.Wifi,
        _ => null,
    };

    /// <summary>
    /// Whether this preference refuses channels naming a cable between two
    /// computers (<see cref="LinkKinds.IsCableBetweenComputers(LinkKind)"/>) — the Network preference.
    /// </summary>
    public static bool ExcludesCablesBetweenComputers(this PreferredLinkClass preferred) => preferred == ObdaRix.Domain.PreferredLinkClass.Network;
}

/// <summary>
/// A monotonic instant owned by whichever platform read it: a count of
/// NANOSECONDS since that platform's arbitrary zero. The clocks share no zero, and
/// nothing compares instants across the boundary. Integer arithmetic — no floating
/// point touches the clock path.
///
/// The arithmetic is <b>guarded rather than unchecked</b>: a single mis-reported value
/// must not wrap around; sums and products saturate.
/// </summary>
public readonly record struct MonotonicInstant(long Nanoseconds) : System.IComparable<MonotonicInstant>
{
    /// <summary>
    /// One TimeSpan tick is 100 nanoseconds; conversions to and from ticks go through this
    /// constant.
    /// </summary>
    private const long NanosecondsPerTick = 100;

    /// <summary>
    /// Ordering is plain numeric on the nanosecond count, which is meaningful only for instants
    /// read from the same platform clock.
    /// </summary>
    public int CompareTo(MonotonicInstant other) => Nanoseconds.CompareTo(other.Nanoseconds);

    public static bool operator <(MonotonicInstant left, MonotonicInstant right) => left.CompareTo(right) < 0;

    public static bool operator >(MonotonicInstant left, MonotonicInstant right) => left.CompareTo(right) > 0;

    public static bool operator <=(MonotonicInstant left, MonotonicInstant right) => left.CompareTo(right) <= 0;

    public static bool operator >=(MonotonicInstant left, MonotonicInstant right) => left.CompareTo(right) >= 0;

    /// <summary>
    /// An instant later by <paramref name="span"/> — saturating rather than wrapping:
    /// a huge span is no instant at all, and a wrapped instant would read as long past.
    /// </summary>
    public static MonotonicInstant operator +(MonotonicInstant instant, System.TimeSpan span) =>
        new(Saturation.Add(instant.Nanoseconds, Saturation.Multiply(span.Ticks, NanosecondsPerTick)));

    /// <summary>
    /// Subtracting a span adds its negation. TimeSpan.Negate throws on TimeSpan.MinValue, so that
    /// one span never reaches the saturating sum.
    /// </summary>
    public static MonotonicInstant operator -(MonotonicInstant instant, System.TimeSpan span) =>
        instant + span.Negate();

    /// <summary>The span from an earlier instant to this one.</summary>
    public static System.TimeSpan operator -(MonotonicInstant later, MonotonicInstant earlier) =>
        System.TimeSpan.FromTicks(Saturation.Add(later.Nanoseconds, -earlier.Nanoseconds) / NanosecondsPerTick);
}
