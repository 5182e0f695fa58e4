namespace ObdaRix.Application;

/// <summary>A wheel delta on the vertical and horizontal axes.</summary>
public readonly record struct WheelDelta(int Vertical, int Horizontal);
