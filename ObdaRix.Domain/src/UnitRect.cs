namespace ObdaRix.Domain;

/// <summary>
/// A rectangle as fractions of placement room, each within 0 to 1. Held by name, so
/// every file reads the same fields and every field means one thing. X and Y are the
/// corner measured down and to the right from the top left; Width and Height are how
/// far it stretches the same way.
/// </summary>
public readonly record struct UnitRect(double X, double Y, double Width, double Height);
