namespace ObdaRix.Domain;

/// <summary>A point in the mirrored image: from its left edge, from its top edge.</summary>
public readonly record struct PicturePoint(double X, double Y);
