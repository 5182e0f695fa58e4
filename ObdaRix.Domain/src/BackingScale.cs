namespace ObdaRix.Domain;

/// <summary>How many captured pixels a point covers; 2 on a Retina display.</summary>
public readonly record struct BackingScale(double Factor)
{
    /// <summary>One pixel to a point: the resolution of an ordinary display.</summary>
    public static readonly BackingScale Standard = new(1.0);

    /// <summary>Two pixels to a point: the resolution of a Retina display.</summary>
    public static readonly BackingScale Retina = new(2.0);

    /// <summary>Whether this describes a scale at which anything is genuinely captured.</summary>
    public bool IsValid => double.IsFinite(Factor) && Factor > 0;
}
