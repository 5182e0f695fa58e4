namespace ObdaRix.Domain;

/// <summary>
/// Converts <see cref="PenPose"/> into each consumer's range.
/// </summary>
public static class PenUnits
{
    /// <summary><see cref="PenInjection.Pressure"/>'s maximum.</summary>
    public const int InjectionPressureMaximum = 1024;

    /// <summary>A full turn in degrees, for <see cref="PenInjection.Rotation"/> after normalisation.</summary>
    private const int FullTurnDegrees = 360;

    /// <summary>A full turn in tenths of a degree.</summary>
    private const int FullTurnTenths = 3600;

    /// <summary>An altitude angle of +90 degrees - a stylus held perpendicular to the display - in tenths of a degree.</summary>
    private const int UprightTenths = 900;

    /// <summary>
    /// The pose in injection units: pressure rescaled onto 0..<see cref="InjectionPressureMaximum"/>, tilts rounded
    /// to whole degrees, and twist rounded to whole degrees and wrapped into one turn.
    /// </summary>
    public static PenInjection Injection(PenPose pose)
        => new(
            (uint)Math.Round((double)pose.Pressure * InjectionPressureMaximum / PenMath.PressureMaximum, MidpointRounding.AwayFromZero),
            Degrees(pose.TiltX),
            Degrees(pose.TiltY),
            (uint)Wrap(Degrees(pose.Twist), FullTurnDegrees));

    /// <summary>
    /// The pose as an orientation in tenths of a degree: the altitude from the tilts' tangents, the azimuth from their
    /// direction turned by 90 degrees (0 when the stylus is upright), and the twist wrapped into one turn.
    /// </summary>
    public static PenOrientation WinTab(PenPose pose)
    {
        // Tilts in hundredths of a degree become radians via pi/18000.
        double tanX = Math.Tan(pose.TiltX * Math.PI / 18000);
        double tanY = Math.Tan(pose.TiltY * Math.PI / 18000);
        // Altitude is atan(1 / sqrt(tanX^2 + tanY^2)); with both tilts 0 the root is 0 and
        // atan2(1, 0) gives exactly 900 tenths.
        int altitudeTenths = (int)Math.Round(Math.Atan2(1, Math.Sqrt(tanX * tanX + tanY * tanY)) * 1800 / Math.PI, MidpointRounding.AwayFromZero);
        // Upright has no defined direction, so the azimuth is pinned to 0 rather than whatever
        // atan2(0, 0) yields.
        int azimuthTenths = altitudeTenths == UprightTenths
            ? 0
            : Wrap((int)Math.Round(Math.Atan2(tanY, tanX) * 1800 / Math.PI, MidpointRounding.AwayFromZero) + UprightTenths, FullTurnTenths);
        // Hundredths become tenths by dividing by 10; a twist of 35996 rounds to 3600 and wraps to
        // 0.
        int twistTenths = Wrap((int)Math.Round(pose.Twist / 10.0, MidpointRounding.AwayFromZero), FullTurnTenths);

        return new(azimuthTenths, altitudeTenths, twistTenths);
    }

    /// <param name="hundredths">A tilt or twist component, within [-36000, 36000].</param>
    private static int Degrees(int hundredths) => (int)Math.Round(hundredths / 100.0, MidpointRounding.AwayFromZero);

    private static int Wrap(int value, int turn)
    {
        // C#'s % keeps the dividend's sign, so a negative value is shifted up by one turn to land
        // in [0, turn).
        int wrapped = value % turn;
        return wrapped < 0 ? wrapped + turn : wrapped;
    }
}
