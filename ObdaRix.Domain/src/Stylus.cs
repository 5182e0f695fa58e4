namespace ObdaRix.Domain;

/// <summary>
/// What the operating system reports of a stylus at one instant: pressure within 0..1, and altitude, azimuth and
/// roll in radians. The shared vocabulary between <see cref="PenMath"/> and its callers.
/// </summary>
public readonly record struct Stylus(double Pressure, double Altitude, double Azimuth, double Roll = 0)
{
    /// <summary>
    /// What is assumed when nothing usable is reported: nothing pressed, held upright.
    /// </summary>
    public static readonly Stylus Resting = new(0, double.Pi / 2, 0);
}

/// <summary>
/// A pen's pose: pressure in 0..<see cref="PenMath.PressureMaximum"/>, tilts in hundredths of a degree within
/// [-9000, 9000], twist in hundredths of a degree within [0, 35999].
/// </summary>
public readonly record struct PenPose(ushort Pressure, short TiltX, short TiltY, ushort Twist);
