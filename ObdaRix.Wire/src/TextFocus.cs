namespace ObdaRix.Wire;

/// <summary>
/// A rectangle in millionths of the physical display, on the x and y axes of
/// <c>pen.samples</c>: an edit's box, and its caret's.
/// </summary>
public sealed record MillionthsRect(long X, long Y, long Width, long Height)
{
    /// <summary>
    /// Each side is clamped on its own, so X plus Width may still pass 1_000_000.
    /// </summary>
    internal MillionthsRect Checked(FieldCheck check, string prefix) => new(
        check.Clamp(X, 0, Millionths.Whole, "x", prefix),
        check.Clamp(Y, 0, Millionths.Whole, "y", prefix),
        check.Clamp(Width, 0, Millionths.Whole, "width", prefix),
        check.Clamp(Height, 0, Millionths.Whole, "height", prefix));
}

/// <summary>
/// Where a computer's text entry is, and whether it is a secure one, in the
/// units <c>pen.samples</c> uses.
/// </summary>
public sealed record TextFocus(MillionthsRect? Frame = null,
                               MillionthsRect? Caret = null,
                               bool? Secure = null,
                               bool? Reveal = null)
    : IControlMessage
{
    /// <inheritdoc />
    public static ushort Kind => 45;

    IControlMessage IControlMessage.Checked(FieldCheck check) =>
        Frame is null
            ? new TextFocus(null, check.Dropped(Caret, "caret"), check.Dropped(Secure, "secure"),
                            check.Dropped(Reveal, "reveal"))
            : this with { Frame = Frame.Checked(check, "frame."),
                          Caret = Caret?.Checked(check, "caret.") };
}
