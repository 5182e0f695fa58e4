namespace ObdaRix.Domain;

/// <summary>
/// What one report injects as: its pressure in 0..<see cref="PenUnits.InjectionPressureMaximum"/>, its tilts in
/// whole degrees, and its rotation in whole degrees within one turn.
/// </summary>
public readonly record struct PenInjection(uint Pressure, int TiltX, int TiltY, uint Rotation);

/// <summary>
/// A pen's orientation as azimuth, altitude and twist, each in tenths of a degree.
/// </summary>
public readonly record struct PenOrientation(int Azimuth, int Altitude, int Twist);
