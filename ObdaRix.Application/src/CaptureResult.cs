/*
 * Records for captured screens: picture size and pixel bytes, monitor desktop bounds, and a frozen
 * screen converting between scaled and desktop pixels.
 */
using System;
using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed record StillPicture(
    int Width,
    int Height,
    byte[] Pixels);

public sealed record ScreenEntry(
    nint Monitor,
    string Name,
    DesktopRect Bounds,
    bool IsDisplay = false);

public sealed record FrozenScreen(
    ScreenEntry Screen,
    double Scale,
    StillPicture Picture)
{
    /// <summary>
    /// Divides desktop bounds by Scale: 2880 pixels wide at scale 2 gives 1440.
    /// </summary>
    public ScreenSize Size => new(Screen.Bounds.Width / Scale, Screen.Bounds.Height / Scale);

    /// <summary>
    /// Scales and rounds each value, then offsets X and Y by the screen origin: X 10 at scale 1.5
    /// on a screen at 1920 gives 1935.
    /// </summary>
    public DesktopRect Pixels(ScreenRect area) => new(Screen.Bounds.X + (int)Math.Round(area.X * Scale),
        Screen.Bounds.Y + (int)Math.Round(area.Y * Scale), (int)Math.Round(area.Width * Scale),
        (int)Math.Round(area.Height * Scale));
}

public sealed record WindowFrame(
    nint Handle,
    DesktopRect Frame);
