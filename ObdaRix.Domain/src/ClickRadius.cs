namespace ObdaRix.Domain;

/// <summary>
/// How far apart a double-click's two presses may land and still count as one. A finger and the point of a pen get
/// different radii.
/// </summary>
public static class ClickRadius
{
    /// <summary>A finger's radius: 24 device points.</summary>
    public const double FingerInDevicePoints = 24.0;

    /// <summary>A pen's radius: 4 points.</summary>
    private const double PenInPoints = 4.0;

    /// <summary>A pen's radius: <c>4 pt</c> times <paramref name="scale"/>.</summary>
    public static double Pen(double scale) => PenInPoints * scale;

    /// <summary>A finger's radius: <c>24 pt</c> on the panel's surface, converted to the desktop's points.</summary>
    public static double Finger(PointSize desktop, DisplayPanel panel)
    {
        PointSize surface = panel.SurfaceSize;
        // With either size empty there is no ratio to convert by, so the radius is taken
        // unconverted rather than dividing by zero.
        if (desktop.IsEmpty || surface.IsEmpty)
        {
            return FingerInDevicePoints;
        }

        double aspect = (double)desktop.Width / desktop.Height;
        // The texture's width as letterboxed into the surface: a 1920x1080 desktop on a 1000x1000
        // surface gives min(1000, 1777.8) = 1000, so 24 * 1920 / 1000 = 46.08 desktop points.
        double texture = Math.Min(surface.Width, surface.Height * aspect);

        return FingerInDevicePoints * desktop.Width / texture;
    }
}
