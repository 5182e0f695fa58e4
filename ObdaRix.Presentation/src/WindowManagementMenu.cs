/*
 * Builds a nested menu of move and snap commands, or a single locked entry that opens Pro. Opened
 * stores the target window handle, and each command's lambda reads that field when clicked. Opened
 * therefore needs to run before an entry is used, and entries act on the latest target.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Window management menu — a Pro feature.</summary>
/// <remarks>Move and snap act on the window the menu was opened from.</remarks>
internal sealed class WindowManagementMenu(
    ToolboxText titles,
    ProMenuText text,
    ProMenuActions actions)
{
    /// <summary>
    /// Stores the handle of the window the menu was opened from.
    /// </summary>
    public void Opened() => target = actions.MenuTarget();

    public MenuEntry? Entry(ProFeatureState proFeatures)
    {
        var move = actions.State(WindowShortcutRow.Move);
        var snap = actions.State(WindowShortcutRow.Snap);
        // With both shortcut rows off there is no entry at all, and Pro state is not checked.
        if (!move.IsOn && !snap.IsOn) return null;
        if (proFeatures is not ProFeatureState.Allowed) return new MenuEntry(text.WindowManagementLocked, actions.OpenPro);
        // One entry per MoveDirection, in enum order, each labelled with its shortcut.
        IReadOnlyList<MenuEntry> moveEntries = move.IsOn
            ? Enum.GetValues<MoveDirection>().Select(direction => new MenuEntry(
                text.WithShortcut(text.Move(direction), move.Modifiers, ShortcutKeys.Of(direction)),
                () => actions.Move(direction, target)))
                .ToList()
            : [];
        // Move entries come first, then the three snap groups; a row that is off contributes empty
        // lists.
        IReadOnlyList<IReadOnlyList<MenuEntry>> groups =
        [
            moveEntries,
            .. SnapGroups.Select(IReadOnlyList<MenuEntry> (group) => snap.IsOn
                ? group
                    .Select(position => new MenuEntry(text.WithShortcut(text.Snap(position), snap.Modifiers, ShortcutKeys.Of(position)), () => actions.Snap(position, target)))
                    .ToList()
                : []),
        ];

        var entries = MenuEntry.Grouped(groups.ToArray());
        return new MenuEntry(titles.WindowManagement, null, null, entries);
    }

    /// <summary>
    /// This order of groups and positions sets the order of the snap entries.
    /// </summary>
    private static readonly SnapPosition[][] SnapGroups =
    [
        [SnapPosition.Fill, SnapPosition.Back],
        [SnapPosition.LeftHalf, SnapPosition.RightHalf],
        [SnapPosition.TopLeft, SnapPosition.TopRight, SnapPosition.BottomLeft, SnapPosition.BottomRight],
    ];
    /// <summary>
    /// Stays zero until Opened is called.
    /// </summary>
    private nint target;
}
