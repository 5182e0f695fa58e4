using System.Globalization;
using ObdaRix.Domain;

namespace ObdaRix.Domain;

/// <summary>
/// Which key each action uses on its own row.
/// </summary>
/// <remarks>
/// A modifier set applies to every key of its row, so each row lists all
/// the keys it uses.
/// </remarks>
public static class ShortcutKeys
{
    /// <summary>
    /// Each row's keys are derived from its actions, so adding a direction, position or workspace
    /// extends the row with no edit here.
    /// </summary>
    private static readonly Dictionary<WindowShortcutRow, IReadOnlySet<ShortcutKey>> Rows = new()
    {
        [WindowShortcutRow.Move] = Enum.GetValues<MoveDirection>()
            .Select(Of)
            .ToHashSet(),
        [WindowShortcutRow.Snap] = Enum.GetValues<SnapPosition>()
            .Select(Of)
            .ToHashSet(),
        [WindowShortcutRow.PictureInPicture] = new HashSet<ShortcutKey> { ShortcutKey.P },
        [WindowShortcutRow.ControlDisplay] = new HashSet<ShortcutKey> { ShortcutKey.K },
        [WindowShortcutRow.Workspaces] = WorkspaceNumber.All
            .Select(Of)
            .ToHashSet(),
    };

    /// <summary>
    /// Every key <paramref name="row" /> uses, bound or not.
    /// </summary>
    public static IReadOnlySet<ShortcutKey> Of(WindowShortcutRow row) => Rows[row];

    /// <summary>
    /// The arrow key that moves in <paramref name="direction" />.
    /// </summary>
    public static ShortcutKey Of(MoveDirection direction) => direction switch
    {
        MoveDirection.Left => ShortcutKey.LeftArrow,
        MoveDirection.Right => ShortcutKey.RightArrow,
        MoveDirection.Up => ShortcutKey.UpArrow,
        _ => ShortcutKey.DownArrow,
    };

    /// <summary>
    /// The key that snaps to <paramref name="position" />: arrows for the
    /// halves, fill and back, U, I, J and K for the corners.
    /// </summary>
    public static ShortcutKey Of(SnapPosition position) => position switch
    {
        SnapPosition.LeftHalf => ShortcutKey.LeftArrow,
        SnapPosition.RightHalf => ShortcutKey.RightArrow,
        SnapPosition.Fill => ShortcutKey.UpArrow,
        SnapPosition.Back => ShortcutKey.DownArrow,
        SnapPosition.TopLeft => ShortcutKey.U,
        SnapPosition.TopRight => ShortcutKey.I,
        SnapPosition.BottomLeft => ShortcutKey.J,
        _ => ShortcutKey.K,
    };

    /// <summary>
    /// The number key that switches to workspace <paramref name="number" />.
    /// </summary>
    public static ShortcutKey Of(WorkspaceNumber number) => (ShortcutKey)((int)ShortcutKey.Digit1 + (number.Value - 1));

    /// <summary>
    /// Which workspace <paramref name="key" /> switches to, or <c>null</c>
    /// if it is not a workspace key.
    /// </summary>
    public static WorkspaceNumber? NumberOf(ShortcutKey key)
    {
        // Relies on Digit1 to Digit9 being consecutive in ShortcutKey, as Of(WorkspaceNumber) does.
        if (key < ShortcutKey.Digit1 || key > ShortcutKey.Digit9)
            return null;

        // Key Digit1 gives 1 and Digit9 gives 9, always within WorkspaceNumber's range, so Of never
        // returns null here.
        return WorkspaceNumber.Of(((int)key - (int)ShortcutKey.Digit1) + 1);
    }

    /// <summary>How the settings window names a key: number keys by their digit.</summary>
    public static string Name(ShortcutKey key)
    {
        WorkspaceNumber number;

        if (NumberOf(key) is { } workspace)
            number = workspace;
        else
            return key.ToString();

        return number.Value.ToString(CultureInfo.InvariantCulture);
    }
}
