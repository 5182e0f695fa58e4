using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One pointer trajectory sample. <paramref name="Pressed"/>/<paramref name="Released"/> carry the
/// new button edge (or none); <paramref name="Relative"/> selects the relative-coordinate interpretation.
/// </summary>
public sealed record PointerUpdate(
    int X,
    int Y,
    PointerButton? Pressed = null,
    PointerButton? Released = null,
    MonotonicInstant? Time = null,
    bool Relative = false);
