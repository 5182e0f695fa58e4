namespace ObdaRix.Application;

/// <summary>
/// Geometry of one monitor inside a display, relative to the display's
/// top-left. Scale is the monitor's display scale factor (1.0 = 100%,
/// 2.0 = 200%).
/// </summary>
public readonly record struct MonitorBounds(int Left, int Top, int Width, int Height, double Scale = 1.0)
{
    /// <summary>
    /// Primary is inferred from position alone: any monitor whose top-left is the display origin
    /// (0, 0).
    /// </summary>
    public bool IsPrimary => Left == 0 && Top == 0;
}
