namespace ObdaRix.Domain;

/// <summary>A point relative to a display's top-left corner.</summary>
public readonly record struct ScreenPoint(double X, double Y);

/// <summary>A display's or a panel's size.</summary>
public readonly record struct ScreenSize(double Width, double Height);

/// <summary>A rectangle relative to a display's top-left corner.</summary>
public readonly record struct ScreenRect(double X, double Y, double Width, double Height)
{
    public double Right => X + Width;

    public double Bottom => Y + Height;

    /// <summary>Narrower or shorter than one unit.</summary>
    public bool IsEmpty => Width < 1 || Height < 1;

    /// <summary>The right and bottom edges are outside.</summary>
    public bool Contains(ScreenPoint point) =>
        point.X >= X && point.X < Right && point.Y >= Y && point.Y < Bottom;

    /// <summary>The rectangle spanned by two opposite corners, in either order.</summary>
    public static ScreenRect Between(ScreenPoint first, ScreenPoint second) =>
        new(Math.Min(first.X, second.X), Math.Min(first.Y, second.Y),
            Math.Abs(first.X - second.X), Math.Abs(first.Y - second.Y));
}
