namespace ObdaRix.Domain;

/// <summary>Converts between the host's click units and the PC's thousandths of a line.</summary>
public static class WheelLines
{
    private const long UnitsPerLine = 120;

    /// <summary>
    /// 120 units make one line: a delta of 120 gives 1000 thousandths, 60 gives 500. Integer
    /// division truncates toward zero.
    /// </summary>
    public static long Thousandths(int units) => (long)units * 1000 / UnitsPerLine;

    public static int Units(long thousandths) => (int)Math.Round(thousandths * (double)UnitsPerLine / 1000);
}
