using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The text of the Pro-only menu entries: window management, display tools,
/// and workspaces.
/// </summary>
public sealed class ProMenuText(TextCatalog text)
{

    // The headings on the Pro-only entries.
    public string WindowManagementLocked => text.Get("windowManagement.menuTitleLocked");
    public string DisplayLocked => text.Get("displayTools.menuTitleLocked");
    public string WorkspacesLocked => text.Get("workspaces.menuTitleLocked");

    /// <summary>
    /// The display's picture-in-picture, and its keyboard and mouse control.
    /// </summary>
    public string PictureInPicture => text.Get("displayTools.pictureInPicture");
    public string Control => text.Get("displayTools.control");

    /// <summary>
    /// The window-management menu's directions.
    /// </summary>
    public string Move(MoveDirection direction) => direction switch
    {
        MoveDirection.Left  => text.Get("windowManagement.moveLeft"),
        MoveDirection.Right => text.Get("windowManagement.moveRight"),
        MoveDirection.Up    => text.Get("windowManagement.moveUp"),
        _                   => text.Get("windowManagement.moveDown"),
    };

    /// <summary>
    /// The window-management menu's snap positions, named for where each one
    /// puts the window.
    /// </summary>
    public string Snap(SnapPosition position) => position switch
    {
        SnapPosition.LeftHalf    => text.Get("windowManagement.leftHalf"),
        SnapPosition.RightHalf   => text.Get("windowManagement.rightHalf"),
        SnapPosition.TopLeft     => text.Get("windowManagement.topLeft"),
        SnapPosition.TopRight    => text.Get("windowManagement.topRight"),
        SnapPosition.BottomLeft  => text.Get("windowManagement.bottomLeft"),
        SnapPosition.BottomRight => text.Get("windowManagement.bottomRight"),
        SnapPosition.Fill        => text.Get("windowManagement.fill"),
        _                        => text.Get("windowManagement.back"),
    };

    /// <summary>
    /// A menu entry with its shortcut on the same line, after a tab.
    /// </summary>
    public string WithShortcut(string title, ShortcutModifiers modifiers, ShortcutKey key) =>
        $"{title}\t{ToolboxText.Modifiers(modifiers)}+{KeyName(key)}";

    /// <summary>
    /// A key's name the way a menu shows it - the arrow keys as words, the
    /// rest as themselves.
    /// </summary>
    private string KeyName(ShortcutKey key) => key switch
    {
        ShortcutKey.LeftArrow  => text.Get("shortcuts.keyLeft"),
        ShortcutKey.RightArrow => text.Get("shortcuts.keyRight"),
        ShortcutKey.UpArrow    => text.Get("shortcuts.keyUp"),
        ShortcutKey.DownArrow  => text.Get("shortcuts.keyDown"),
        _                 => ShortcutKeys.Name(key),
    };
}
