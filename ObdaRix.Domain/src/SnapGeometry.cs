namespace ObdaRix.Domain;

/// <summary>
/// Where a window belongs when snapped, and where it sits when centred on a snapped frame.
/// </summary>
public static class SnapGeometry
{
    /// <summary>The frame a window occupies when snapped to <paramref name="position"/> on an area.</summary>
    /// <remarks>
    /// Halves are computed so that a pair fit the area exactly: the second takes the remainder rather than half again,
    /// otherwise an odd pixel is left over at the edge.
    /// </remarks>
    public static DesktopRect Frame(SnapPosition position, DesktopRect area)
    {
        // Integer halves round down, so on an area 1921 wide the left half gets 960 and the right
        // gets 961.
        var halfWidth = area.Width / 2;
        var halfHeight = area.Height / 2;
        var rightWidth = area.Width - halfWidth;
        var bottomHeight = area.Height - halfHeight;

        // Back throws here and must be handled before this is called.
        return position switch
        {
            SnapPosition.LeftHalf => area with { Width = halfWidth },
            SnapPosition.RightHalf => new(area.X + halfWidth, area.Y, rightWidth, area.Height),
            SnapPosition.TopLeft => new(area.X, area.Y, halfWidth, halfHeight),
            SnapPosition.TopRight => new(area.X + halfWidth, area.Y, rightWidth, halfHeight),
            SnapPosition.BottomLeft => new(area.X, area.Y + halfHeight, halfWidth, bottomHeight),
            SnapPosition.BottomRight => new(area.X + halfWidth, area.Y + halfHeight, rightWidth, bottomHeight),
            SnapPosition.Fill => area,
            _ => throw new ArgumentOutOfRangeException(nameof(position), position, "Back has no frame of its own."),
        };
    }

    /// <summary>
    /// The frame at which <paramref name="window"/> would have to sit for the two to be centred on each other,
    /// kept within <paramref name="area"/>.
    /// </summary>
    public static DesktopRect Centred(DesktopRect window, DesktopRect snapped, DesktopRect area)
    {
        // The offset may be negative when the window is larger than the snapped frame, placing it
        // outside that frame.
        var centred = window with
        {
            X = snapped.X + (snapped.Width - window.Width) / 2,
            Y = snapped.Y + (snapped.Height - window.Height) / 2,
        };

        // Clamping after centring keeps an oversized or offset window inside the area, even if it
        // is then no longer centred.
        return WindowGeometry.Clamp(centred, area);
    }
}
