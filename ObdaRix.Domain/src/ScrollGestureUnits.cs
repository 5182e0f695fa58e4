using static System.Math;

namespace ObdaRix.Domain;

/// <summary>
/// Turns one finger-scroll gesture's travel into whole scroll units: nothing is reported until the travel reaches
/// a deciding distance, then the dominant axis - at least twice the other's travel - is kept for the rest of the
/// gesture, or both axes when neither dominates. Fractions are carried over so nothing is lost to rounding. Pure:
/// no clock, no OS, no state but the one gesture's own.
/// </summary>
public sealed class ScrollGestureUnits
{
    /// <summary>The travel on either axis needed before the axes are decided.</summary>
    private const double DecidingTravel = 12;

    /// <summary>How many times the other axis's travel an axis needs to dominate.</summary>
    private const double DominantRatio = 2;

    /// <summary>The travel not yet reported, per axis.</summary>
    private double x, y;

    /// <summary>Decided once and kept until <see cref="Reset"/>.</summary>
    private Axes axes;

    /// <summary>
    /// Adds a report's travel and returns the whole units it ships; the remainder waits for more to come.
    /// </summary>
    public (int X, int Y) Units(double dx, double dy)
    {
        // Non-finite travel is dropped so one bad report cannot poison the running remainder.
        x += double.IsFinite(dx) ? dx : 0;
        y += double.IsFinite(dy) ? dy : 0;

        if (axes == Axes.Undecided)
        {
            double ax = Abs(x), ay = Abs(y);

            // Travel cancelling back under the threshold stays undecided; nothing ships until one
            // axis reaches 12.
            if (Max(ax, ay) < DecidingTravel)
            {
                return (0, 0);
            }

            // Vertical is tested first, so with both zero-free ties this cannot arise; x = 5, y =
            // 12 gives Vertical since 12 < 10 fails, so this gives Both.
            axes = ay >= DominantRatio * ax ? Axes.Vertical
                : ax >= DominantRatio * ay ? Axes.Horizontal
                : Axes.Both;
        }

        if (axes == Axes.Vertical)
        {
            // The dropped axis's travel is discarded each report, not carried, so it cannot
            // surface later.
            x = 0;
        }
        else if (axes == Axes.Horizontal)
        {
            y = 0;
        }

        return (Take(ref x), Take(ref y));
    }

    /// <summary>A new run, for a new finger-scroll gesture.</summary>
    public void Reset()
    {
        x = 0;
        y = 0;
        axes = Axes.Undecided;
    }

    private static int Take(ref double remainder)
    {
        // Truncating toward zero keeps the remainder's sign the same as the travel, so 2.7 ships 2
        // and keeps 0.7, and -2.7 ships -2 and keeps -0.7.
        double units = Truncate(remainder);
        remainder -= units;

        // Clamping keeps an enormous remainder from wrapping when cast to int; the excess over the
        // clamp is lost.
        return (int)Clamp(units, int.MinValue, int.MaxValue);
    }

    /// <summary>Which axes are reported for the rest of a run.</summary>
    private enum Axes
    {
        Undecided,
        Vertical,
        Horizontal,
        Both,
    }
}
