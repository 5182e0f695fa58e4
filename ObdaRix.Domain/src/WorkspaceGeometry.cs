namespace ObdaRix.Domain;

/// <summary>
/// Where a window sits, measured so it means the same whatever it is plugged into.
/// </summary>
public static class WorkspaceGeometry
{
    /// <summary>
    /// A window as fractions of the room it sits in, left unrounded: a pixel count
    /// made lossy a step at a time is how a window ends up a pixel to the left of
    /// where it was put.
    /// </summary>
    public static UnitRect Fraction(DesktopRect frame, DesktopRect workArea) => new(
        (double)(frame.X - workArea.X) / workArea.Width,
        (double)(frame.Y - workArea.Y) / workArea.Height,
        (double)frame.Width / workArea.Width,
        (double)frame.Height / workArea.Height);

    /// <summary>
    /// The window in the room it sits in now, kept inside it: a saved size can be
    /// larger than a screen it is applied to, and a title bar dragged off the top is a
    /// window the owner has to go and fetch.
    /// </summary>
    public static DesktopRect Frame(UnitRect fraction, DesktopRect workArea) => WindowGeometry.Clamp(
        new DesktopRect(
            workArea.X + (int)Math.Round(fraction.X * workArea.Width),
            workArea.Y + (int)Math.Round(fraction.Y * workArea.Height),
            (int)Math.Round(fraction.Width * workArea.Width),
            (int)Math.Round(fraction.Height * workArea.Height)),
        workArea);

    /// <summary>A window's position in screen space, made measurable rather than saved. The room shifts between sessions and this does not.</summary>
    public static DesktopRect ToWorkspace(DesktopRect screen, MonitorArea primary) => screen with
    {
        X = screen.X - (primary.WorkArea.X - primary.Bounds.X),
        Y = screen.Y - (primary.WorkArea.Y - primary.Bounds.Y),
    };

    /// <summary>The other way round, at restore time, against the primary's CURRENT bounds.</summary>
    public static DesktopRect FromWorkspace(DesktopRect workspace, MonitorArea primary) => workspace with
    {
        X = workspace.X + (primary.WorkArea.X - primary.Bounds.X),
        Y = workspace.Y + (primary.WorkArea.Y - primary.Bounds.Y),
    };
}
