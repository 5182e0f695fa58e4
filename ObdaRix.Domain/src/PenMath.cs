namespace ObdaRix.Domain;

/// <summary>
/// The conversions from what the operating system reports of a pen - pressure, altitude, azimuth, roll - into
/// <see cref="PenPose"/>'s ranges.
/// </summary>
public static class PenMath
{
    /// <summary><see cref="PenPose.Pressure"/>'s maximum.</summary>
    public const ushort PressureMaximum = 4095;

    /// <summary><c>18000 / pi</c>.</summary>
    private const double HundredthsPerRadian = 5729.5779513082325;

    /// <summary>
    /// One turn in hundredths of a degree.
    /// </summary>
    private const int FullTurn = 36000;

    /// <summary>
    /// Below this, an in-plane component is rounding noise: a stylus held upright must read as a tilt of
    /// exactly 0 on both axes.
    /// </summary>
    private const double Negligible = 1e-12;

    /// <summary>
    /// The stylus as a <see cref="PenPose"/>: pressure scaled to <see cref="PressureMaximum"/> while in contact and 0
    /// otherwise, the lean given by altitude and azimuth resolved into X and Y tilts in hundredths of a degree, and
    /// the roll as twist in hundredths of a degree within one turn. Values that are not finite fall back to
    /// <see cref="Stylus.Resting"/>'s.
    /// </summary>
    public static PenPose Pose(Stylus stylus, bool inContact)
    {
        Stylus resting = Stylus.Resting;
        // Out of contact the pressure is always 0, whatever is reported; otherwise it is clamped
        // to 0..1 so the cast to ushort cannot overflow.
        double pressure = inContact && double.IsFinite(stylus.Pressure) ? Math.Clamp(stylus.Pressure, 0, 1) : 0;
        // Clamping to [0, pi/2] keeps the height non-negative, so each tilt stays within [-9000,
        // 9000].
        double altitude = double.IsFinite(stylus.Altitude) ? Math.Clamp(stylus.Altitude, 0, double.Pi / 2) : resting.Altitude;
        double azimuth = double.IsFinite(stylus.Azimuth) ? stylus.Azimuth : resting.Azimuth;
        double roll = double.IsFinite(stylus.Roll) ? stylus.Roll : resting.Roll;
        (short tiltX, short tiltY) = Tilt(altitude, azimuth);

        return new(
            (ushort)Math.Round(pressure * PressureMaximum, MidpointRounding.AwayFromZero),
            tiltX,
            tiltY,
            Twist(roll));
    }

    /// <summary>The stylus direction resolved into X and Y tilts.</summary>
    private static (short X, short Y) Tilt(double altitude, double azimuth)
    {
        double onGroundplane = Math.Cos(altitude);
        double height = Math.Sin(altitude);

        // Each tilt is the angle of that axis's in-plane component against the height: altitude
        // pi/4 at azimuth 0 gives atan2(0.707, 0.707) = 4500 on X and 0 on Y.
        return (Angle(Clean(onGroundplane * Math.Cos(azimuth)), height), Angle(Clean(onGroundplane * Math.Sin(azimuth)), height));
    }

    private static short Angle(double along, double height)
        => (short)Math.Round(Math.Atan2(along, Clean(height)) * HundredthsPerRadian, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Without this, cos(pi/2) is about 6e-17 rather than 0, and upright would not read as exactly
    /// 0.
    /// </summary>
    private static double Clean(double component)
        => Math.Abs(component) < Negligible ? 0 : component;

    /// <summary>The roll in hundredths of a degree, wrapped into [0, 36000).</summary>
    private static ushort Twist(double roll)
    {
        // The remainder keeps the sign of the roll, so negative rolls land in (-36000, 0] and are
        // shifted up below; the final % 36000 catches rounding up to a full turn.
        int hundredths = (int)Math.Round(roll % (2 * double.Pi) * HundredthsPerRadian, MidpointRounding.AwayFromZero) % FullTurn;

        return (ushort)(hundredths < 0 ? hundredths + FullTurn : hundredths);
    }
}
