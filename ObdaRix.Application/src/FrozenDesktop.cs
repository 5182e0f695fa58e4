using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// A still of the whole desktop taken when a capture begins: every display and the
/// desktop top-most first, with the pointer's place.
/// </summary>
/// <param name="Screens">
/// The frozen screens; every window of each is bounded by that screen.
/// </param>
/// <param name="Windows">
/// The other desktop windows, top-most first, bounded by the screens.
/// </param>
/// <param name="Pointer">The pointer's position in desktop space.</param>
public sealed record FrozenDesktop(
    IReadOnlyList<FrozenScreen> Screens,
    IReadOnlyList<WindowFrame> Windows,
    DesktopPoint Pointer)
{
    /// <summary>The frozen screen under the pointer; the first when none is.</summary>
    public FrozenScreen ScreenUnderPointer =>
        Screens.FirstOrDefault(screen => screen.Screen.Bounds.Holds(Pointer)) ?? Screens[0];
}
