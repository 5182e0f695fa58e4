namespace ObdaRix.Domain;

/// <summary>
/// A number of captured pixels.
/// </summary>
/// <remarks>
/// <para>
/// These are the pixels the platform actually captures: scaled up by the display's backing factor and reduced by
/// a recording region where one is set.
/// Not points, and not to be confused with <see cref="PointSize"/>.
/// </para>
/// <para>
/// <b>Do not use this as an encoder input geometry.</b>
/// Hardware encoders constrain frame dimensions to multiples of 16, so what they take as input is a
/// <see cref="Monitor"/> <c>Multiple16Width</c>/<c>Multiple16Height</c> — not this type, and certainly not
/// <c>Bounds</c>, which is in points.
/// </para>
/// </remarks>
public readonly record struct PixelSize(int Width, int Height)
{
    /// <summary>Nothing at all; what every screen reports when nothing is recording.</summary>
    public static readonly PixelSize Zero = new(0, 0);

    /// <summary>Whether there is anything to capture.</summary>
    public bool IsEmpty => Width <= 0 || Height <= 0;

    /// <summary>How many pixels this is: the basis of an encoder's cost.</summary>
    public long PixelCount => IsEmpty ? 0 : (long)Width * Height;

    /// <summary>Whether this fits entirely within <paramref name="other"/>.</summary>
    public bool FitsIn(PixelSize other) => Width <= other.Width && Height <= other.Height;
}
