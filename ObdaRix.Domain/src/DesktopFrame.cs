namespace ObdaRix.Domain;

using System;

/// <summary>A frame on the desktop: its origin and size in system coordinates.</summary>
public readonly record struct DesktopFrame (double X, double Y, double Width, double Height)
{
	/// <summary>Whether the point lies within the frame after it is grown outward by the margin on every side.</summary>
	public bool Contains (DesktopPosition point, double margin)
		=> point.X >= X - margin && point.X <= X + Width + margin
		&& point.Y >= Y - margin && point.Y <= Y + Height + margin;

	/// <summary>
	/// This frame cut down to fit inside the bounds, or <c>null</c> where the two do not overlap.
	/// A frame with no width survives as long as it lies on the bounds.
	/// </summary>
	public DesktopFrame? ClippedTo (DesktopFrame bounds)
	{
		// The overlap is the larger of the two starts to the smaller of the two ends on each axis.
		double left = Math.Max (X, bounds.X), right = Math.Min (X + Width, bounds.X + bounds.Width);
		double top = Math.Max (Y, bounds.Y), bottom = Math.Min (Y + Height, bounds.Y + bounds.Height);

		// A frame with no height is always dropped, but one with no width is kept when its edge
		// touches the bounds, so a zero-width caret can still be shown.
		return top >= bottom || left >= right && !(Width == 0 && left == right)
			? null
			: new DesktopFrame (left, top, right - left, bottom - top);
	}

	/// <summary>This frame's position and size as fractions of the bounds'.</summary>
	public PictureRect FractionOf (DesktopFrame bounds)
		=> new ((X - bounds.X) / bounds.Width, (Y - bounds.Y) / bounds.Height, Width / bounds.Width, Height / bounds.Height);
}
