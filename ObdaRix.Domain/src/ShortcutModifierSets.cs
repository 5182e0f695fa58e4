namespace ObdaRix.Domain;

/// <summary>
/// The modifier sets the window shortcut rows can use, and each row's
/// default.
/// </summary>
public static class ShortcutModifierSets
{
    /// <summary>
    /// The default set of the Move row.
    /// </summary>
    public const ShortcutModifiers MoveDefault =
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win;

    /// <summary>
    /// The default set of the Snap row.
    /// </summary>
    public const ShortcutModifiers SnapDefault =
        ShortcutModifiers.Control | ShortcutModifiers.Shift | ShortcutModifiers.Win;

    /// <summary>
    /// The default set of the Picture in Picture row.
    /// </summary>
    public const ShortcutModifiers PictureInPictureDefault =
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win;

    /// <summary>
    /// The default set of the Workspaces row.
    /// </summary>
    public const ShortcutModifiers WorkspacesDefault =
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win;

    /// <summary>
    /// The default set of the Control Display row.
    /// </summary>
    public const ShortcutModifiers ControlDisplayDefault =
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win;

    /// <summary>
    /// Every set the settings window will offer <paramref name="row" />.
    /// </summary>
    /// <remarks>
    /// The row's offered sets, without any set that another row sharing one
    /// of its keys is already on, so a choice can never clash.
    /// </remarks>
    public static IReadOnlyList<ShortcutModifiers> For(WindowShortcutRow row, Func<WindowShortcutRow, ShortcutModifiers> setOf)
    {
        // Workspaces picks from its own shorter list, since its keys are the number keys.
        var offered = row == WindowShortcutRow.Workspaces ? OfferedWithDigits : Offered;

        // A set is dropped only when a row sharing at least one key already uses it; rows with
        // disjoint keys may share a set, as the defaults do for P, K and the digits.
        return [.. offered
            .Where(set => !Enum.GetValues<WindowShortcutRow>()
                .Any(other => other != row
                    && ShortcutKeys.Of(other).Overlaps(ShortcutKeys.Of(row))
                    && setOf(other) == set))];
    }

    /// <summary>The sets the settings window offers to switch a row to.</summary>
    /// <remarks>
    /// Ctrl+Alt+Win first. Whatever is offered is still filtered by
    /// <see cref="For" /> against the sets of rows sharing a key.
    /// </remarks>
    public static readonly IReadOnlyList<ShortcutModifiers> Offered =
    [
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win,
        ShortcutModifiers.Control | ShortcutModifiers.Shift | ShortcutModifiers.Win,
        ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win,
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win,
    ];

    // The Workspaces row is on the number keys, so it is offered fewer sets.
    public static readonly IReadOnlyList<ShortcutModifiers> OfferedWithDigits =
    [
        ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win,
        ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win,
    ];
}
