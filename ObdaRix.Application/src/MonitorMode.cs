using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>One display mode the screen under test reported (value equality).</summary>
/// <param name="Size">The mode's resolution, in pixels.</param>
/// <param name="Refresh">The mode's refresh rate.</param>
public readonly record struct MonitorMode(PixelSize Size, RefreshRate Refresh);
