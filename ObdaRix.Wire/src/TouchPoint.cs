namespace ObdaRix.Wire;

/// <summary>A point in millionths of the physical display's area.</summary>
internal static class TouchPoint
{
    public static (long? X, long? Y) Checked(long? x, long? y, FieldCheck check)
    {
        // X and Y must come together; one without the other is not a point.
        FieldCheck.Paired(x, y, "x", "y");

        // Out-of-range values are pulled to the edge rather than rejected, e.g. 1_200_000 becomes
        // 1_000_000.
        return (check.Clamp(x, 0, Millionths.Whole, "x"),
                check.Clamp(y, 0, Millionths.Whole, "y"));
    }
}
