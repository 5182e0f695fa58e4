namespace ObdaRix.Domain;

/// <summary>
/// A display refresh rate in whole hertz. Never float: rates are carried as whole hertz.
/// </summary>
public readonly record struct RefreshRate(int Hertz)
{
    /// <summary>
    /// The rate used only when nothing supplies a better one.
    /// </summary>
    public static readonly RefreshRate SixtyHertz = new(60);

    /// <summary>
    /// Whether the rate can pace a stream at all: strictly positive.
    /// </summary>
    public bool IsValid => Hertz > 0;
}
