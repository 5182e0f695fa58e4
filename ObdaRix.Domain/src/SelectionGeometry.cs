namespace ObdaRix.Domain;

/// <summary>
/// The capture selection's gestures as pure geometry, relative to a
/// display's top-left corner (view space).
/// </summary>
public static class SelectionGeometry
{
    public const double Nudge = 1;
    public const double LargeNudge = 10;

    /// <summary>
    /// A fresh rectangle from the mouse-down origin to the live pointer,
    /// clamped into the display; square makes it square by the SHORTER drag
    /// axis, each axis keeping its own drag direction, so the square still
    /// shrinks with the pointer on a long axis too.
    /// </summary>
    public static ScreenRect Drag(ScreenPoint start, ScreenPoint pointer, bool square, ScreenSize screen)
    {
        var origin = Inside(start, screen);
        var corner = Inside(pointer, screen);

        if (square)
        {
            // The shorter axis sets the side. Dragging from (100,100) to (40,300) gives side 60
            // and a corner at (40,160), keeping the leftward and downward directions.
            double side = Math.Min(
                Math.Abs(corner.X - origin.X),
                Math.Abs(corner.Y - origin.Y));
            // CopySign on a zero delta gives a positive sign, so a drag flat on one axis yields a
            // zero-size rectangle.
            corner = new ScreenPoint(
                origin.X + Math.CopySign(side, corner.X - origin.X),
                origin.Y + Math.CopySign(side, corner.Y - origin.Y));
        }

        return ScreenRect.Between(origin, corner);
    }

    /// <summary>
    /// One handle dragged to the pointer. Edges follow on their own axes;
    /// corners move freely, or — with the aspect held — along the held
    /// ratio with the drag's dominant axis driving.
    /// </summary>
    public static ScreenRect Resize(
        ScreenRect start, SelectionHandle handle, ScreenPoint pointer,
        bool keepAspect, ScreenSize screen)
    {
        // The pointer is clamped first, so an edge never leaves the display.
        var corner = Inside(pointer, screen);
        bool wideLeft = handle is SelectionHandle.TopLeft or SelectionHandle.Left or SelectionHandle.BottomLeft;
        bool wideRight = handle is SelectionHandle.TopRight or SelectionHandle.Right or SelectionHandle.BottomRight;
        bool tallTop = handle is SelectionHandle.TopLeft or SelectionHandle.Top or SelectionHandle.TopRight;
        bool tallBottom = handle is SelectionHandle.BottomLeft or SelectionHandle.Bottom or SelectionHandle.BottomRight;

        // The anchor is the corner or edge opposite the grabbed handle; an edge handle keeps the
        // start's other axis whole, giving Between the start's far edges.
        var anchor = new ScreenPoint(
            wideLeft ? start.Right : start.X,
            tallTop ? start.Bottom : start.Y);
        var moving = new ScreenPoint(
            wideLeft || wideRight ? corner.X : start.Right,
            tallTop || tallBottom ? corner.Y : start.Bottom);

        bool isCorner = (wideLeft || wideRight) && (tallTop || tallBottom);
        // Aspect is kept only on corners, and never for a zero-width or zero-height start, to
        // avoid dividing by zero.
        if (keepAspect && isCorner && start.Width > 0 && start.Height > 0)
            moving = KeepAspect(anchor, moving, start.Width / start.Height, screen);

        // Dragging past the anchor flips the rectangle instead of giving it a negative size.
        return ScreenRect.Between(anchor, moving);
    }

    /// <summary>Moved whole, clamped to stay entirely inside the display
    /// (view space).</summary>
    public static ScreenRect Move(ScreenRect rect, double dx, double dy, ScreenSize screen)
    {
        // When the rectangle is larger than the display, the upper bound falls to 0, so it sits at
        // the top-left.
        var moved = rect with
        {
            X = Math.Clamp(rect.X + dx, 0, Math.Max(0, screen.Width - rect.Width)),
            Y = Math.Clamp(rect.Y + dy, 0, Math.Max(0, screen.Height - rect.Height)),
        };
        return moved;
    }

    /// <summary>One arrow press's move — by LargeNudge when large.</summary>
    public static ScreenRect NudgeBy(ScreenRect rect, int dx, int dy, bool large, ScreenSize screen)
    {
        double step = large ? LargeNudge : Nudge;
        return Move(rect, dx * step, dy * step, screen);
    }

    /// <summary>Cut to the display's view-space bounds.</summary>
    public static ScreenRect Clamp(ScreenRect rect, ScreenSize screen)
    {
        // Unlike Move, this cuts the rectangle rather than sliding it, so a rectangle fully
        // outside the display becomes zero-sized at an edge.
        double left = Math.Clamp(rect.X, 0, screen.Width);
        double top = Math.Clamp(rect.Y, 0, screen.Height);
        double right = Math.Clamp(rect.Right, 0, screen.Width);
        double bottom = Math.Clamp(rect.Bottom, 0, screen.Height);
        return new ScreenRect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
    }

    /// <summary>First handle whose resize point is within the reach; the
    /// corners first (they win a shared point).</summary>
    public static SelectionHandle? HandleAt(ScreenRect rect, ScreenPoint point, double reach)
    {
        foreach (var handle in CornersFirst)
        {
            var spot = Spot(rect, handle);
            // A square reach test around each spot; the corners are tested before the edges, so on
            // a tiny rectangle a corner wins where its reach overlaps an edge midpoint.
            if (Math.Abs(spot.X - point.X) <= reach && Math.Abs(spot.Y - point.Y) <= reach)
                return handle;
        }
        return null;
    }

    /// <summary>A handle's resize point on the selection.</summary>
    public static ScreenPoint Spot(ScreenRect rect, SelectionHandle handle)
    {
        double midX = rect.X + rect.Width / 2;
        double midY = rect.Y + rect.Height / 2;
        return handle switch
        {
            SelectionHandle.TopLeft => new ScreenPoint(rect.X, rect.Y),
            SelectionHandle.Top => new ScreenPoint(midX, rect.Y),
            SelectionHandle.TopRight => new ScreenPoint(rect.Right, rect.Y),
            SelectionHandle.Right => new ScreenPoint(rect.Right, midY),
            SelectionHandle.BottomRight => new ScreenPoint(rect.Right, rect.Bottom),
            SelectionHandle.Bottom => new ScreenPoint(midX, rect.Bottom),
            SelectionHandle.BottomLeft => new ScreenPoint(rect.X, rect.Bottom),
            _ => new ScreenPoint(rect.X, midY),
        };
    }

    private static ScreenPoint Inside(ScreenPoint point, ScreenSize screen) =>
        new(Math.Clamp(point.X, 0, screen.Width), Math.Clamp(point.Y, 0, screen.Height));

    static readonly SelectionHandle[] CornersFirst =
    [
        SelectionHandle.TopLeft, SelectionHandle.TopRight,
        SelectionHandle.BottomRight, SelectionHandle.BottomLeft,
        SelectionHandle.Top, SelectionHandle.Right,
        SelectionHandle.Bottom, SelectionHandle.Left,
    ];

    /// <summary>
    /// The dominant drag axis drives and the other follows at the held ratio,
    /// each keeping its own direction; capped so the rectangle stays inside
    /// the display.
    /// </summary>
    private static ScreenPoint KeepAspect(
        ScreenPoint anchor, ScreenPoint corner, double aspect, ScreenSize screen)
    {
        double deltaX = corner.X - anchor.X;
        double deltaY = corner.Y - anchor.Y;
        // Whichever axis reaches farther, in width terms, drives. With aspect 2 and deltas
        // (30,40), the width is max(30,80)=80 and the height 40.
        double width = Math.Max(Math.Abs(deltaX), Math.Abs(deltaY) * aspect);

        // Room from the anchor to the display edge in the drag's direction.
        double roomX = deltaX < 0 ? anchor.X : screen.Width - anchor.X;
        double roomY = deltaY < 0 ? anchor.Y : screen.Height - anchor.Y;
        // Capping the width by both rooms keeps the ratio while staying on the display; an anchor
        // at the edge caps it to 0.
        width = Math.Min(width, Math.Min(roomX, roomY * aspect));

        double height = width / aspect;
        // A zero delta takes the positive sign.
        return new ScreenPoint(
            anchor.X + Math.CopySign(width, deltaX),
            anchor.Y + Math.CopySign(height, deltaY));
    }
}

/// <summary>
/// A window dragged by a grip point: the window keeps its offset from the
/// pointer while it follows.
/// </summary>
public readonly record struct WindowDrag(DesktopPoint Window, DesktopPoint Pointer)
{
    /// <summary>Where the window sits now, given where the pointer is now.</summary>
    public DesktopPoint Place(DesktopPoint pointer) =>
        new(Window.X + pointer.X - Pointer.X, Window.Y + pointer.Y - Pointer.Y);
}
