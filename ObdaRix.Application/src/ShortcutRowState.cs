using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One row in Shortcuts: switch, combination, the combination taken next to it, and the default.
/// </summary>
/// <param name="IsOn">the row's switch</param>
/// <param name="Modifiers">the combination in use, the default until set</param>
/// <param name="Taken">the keys the system does not hand over; an empty set when the row is off</param>
/// <param name="DefaultModifiers">the combination the app registers</param>
public sealed record ShortcutRowState(
    bool IsOn,
    ShortcutModifiers Modifiers,
    IReadOnlySet<ShortcutKey> Taken,
    ShortcutModifiers DefaultModifiers)
{
    /// <summary>
    /// Compares the stored combination with the registered default, so a row showing false is the
    /// one a section's restore would change.
    /// </summary>
    public bool HasDefaultModifiers => Modifiers == DefaultModifiers;
}
