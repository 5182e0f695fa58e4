namespace ObdaRix.Domain;

/// <summary>
/// Numeric operations that pin at the edges of their range instead of wrapping.
/// </summary>
/// <remarks>
/// Options may come from disk or from a later version.
/// Wrapping would turn a rate that clamps to an encoder's legal range into a negative one that fails.
/// </remarks>
internal static class Saturation
{
    /// <summary>Rounds to the nearest whole number, clamping rather than overflowing.</summary>
    public static long ToInt64(double value)
    {
        // NaN would otherwise fall through both clamps and cast to an unspecified value, so it is
        // pinned to zero.
        if (double.IsNaN(value)) return 0;

        // Rounding happens before the range checks so that a value such as 2.5 becomes 3 and then
        // clamps, rather than truncating toward zero.
        var rounded = Math.Round(value, MidpointRounding.AwayFromZero);
        return rounded >= long.MaxValue ? long.MaxValue :
               rounded <= long.MinValue ? long.MinValue : (long)rounded;
    }

    /// <summary>The product of two numbers, clamping rather than overflowing.</summary>
    public static long Multiply(long left, long right) => Clamp((Int128)left * right);

    /// <summary>The sum of two numbers, clamping rather than overflowing.</summary>
    public static long Add(long left, long right) => Clamp((Int128)left + right);

    /// <summary>
    /// Int128 holds any product or sum of two longs exactly, so clamping after the operation never
    /// sees a wrapped value.
    /// </summary>
    private static long Clamp(Int128 value) =>
        (long)Int128.Clamp(value, long.MinValue, long.MaxValue);
}
