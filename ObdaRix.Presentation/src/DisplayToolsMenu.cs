/*
 * Builds the Pro display-tools submenu from the two shortcut rows, the Pro feature state and the
 * computer's current displays. Entry reads both rows, gathers the matching displays for each tool
 * with Candidates, and shapes each tool's item with Tool. Clicking an item passes that display's
 * id to the matching action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

internal sealed class DisplayToolsMenu(ToolboxText titles, ProMenuText text, ProMenuActions actions)
{
    // The Pro submenu: the targeted displays' PiP and Control items, each shown only while
    // its shortcut row is On; without Pro unlocked a single locked item is shown instead.
    public MenuEntry? Entry(ProFeatureState proFeatures, ComputerStatus status)
    {
        var pip = actions.State(WindowShortcutRow.PictureInPicture);
        var control = actions.State(WindowShortcutRow.ControlDisplay);
        // Both rows Off hides the submenu entirely, even when Pro is locked, so the locked item
        // only appears when at least one row is On.
        if (!pip.IsOn && !control.IsOn) return null;
        if (proFeatures != ProFeatureState.Allowed)
            return new MenuEntry(text.DisplayLocked, actions.OpenPro);
        // Targets are fetched once and shared by both tools.
        var targets = actions.Targets();
        var items = new List<MenuEntry>();
        if (pip.IsOn)
            items.Add(Tool(
                text.WithShortcut(text.PictureInPicture, pip.Modifiers, ShortcutKey.P), Candidates(status, targets, DisplayTools.PictureInPicture, target => target.ShowsPictureInPicture), actions.PictureInPicture));
        if (control.IsOn)
            items.Add(Tool(
                text.WithShortcut(text.Control, control.Modifiers, ShortcutKey.K), Candidates(status, targets, DisplayTools.DesktopControl, target => target.IsControlled), actions.ToggleControl));
        return new MenuEntry(titles.DisplayGroup, Items: items);
    }

    /// <summary>
    /// With no candidates the item has a title but no action; with one it acts on that display
    /// directly; with two or more it becomes a submenu with one entry per display, each carrying
    /// its own checked state.
    /// </summary>
    private static MenuEntry Tool(
        string title, List<(DisplayStatus Display, bool Checked)>? candidates, Action<InstallationId> act) =>
        candidates switch
        {
            { Count: 0 } => new MenuEntry(title),
            { Count: 1 } sole => new MenuEntry(title, () => act(sole[0].Display.Id), sole[0].Checked, null, sole[0].Display.Id.ToString()),
            _ => new MenuEntry(title, Items: [.. candidates.Select(candidate => new MenuEntry(
                candidate.Display.Name, () => act(candidate.Display.Id), candidate.Checked, null, candidate.Display.Id.ToString()))]),
        };

    /// <summary>
    /// Results follow the order of status.Displays; displays without a target supporting the tool
    /// are dropped, and a display matched by two targets appears twice.
    /// </summary>
    private static List<(DisplayStatus Display, bool Checked)> Candidates(
        ComputerStatus status,
        IReadOnlyList<DesktopToolTarget> targets,
        DisplayTools tool,
        Func<DesktopToolTarget, bool> isChecked) =>
        [.. status.Displays.SelectMany(display =>
            targets.Where(target => target.Display == display.Id && target.Tools.HasFlag(tool))
                .Select(target => (Display: display, Checked: isChecked(target))))];
}
