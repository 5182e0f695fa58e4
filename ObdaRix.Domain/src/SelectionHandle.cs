namespace ObdaRix.Domain;

/// <summary>
/// A resize handle on a capture selection: the four corners and the four edge midpoints,
/// clockwise from the top-left (the overlay lays its handle rectangles out in this order).
/// </summary>
public enum SelectionHandle { TopLeft, Top, TopRight, Right, BottomRight, Bottom, BottomLeft, Left }
