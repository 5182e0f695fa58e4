/*
 * Builds the workspaces menu: a locked entry when Pro is not allowed, otherwise the saved
 * workspaces followed by a separate group holding the save-current-windows entry.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Workspaces menu — a Pro feature.</summary>
internal sealed class WorkspacesMenu(
    ToolboxText titles,
    ProMenuText text,
    ProMenuActions actions)
{
    public MenuEntry? Entry(ProFeatureState proFeatures)
    {
        // Unlike the window management menu, this never returns null.
        if (proFeatures is not ProFeatureState.Allowed)
            return new MenuEntry(text.WorkspacesLocked, actions.OpenPro);

        // Read once per call and shared by every saved workspace's label.
        var keys = actions.Workspaces.State();
        IReadOnlyList<MenuEntry> saved = actions.Workspaces.Saved()
            .Select(workspace => new MenuEntry(
                keys.IsOn
                    ? text.WithShortcut(workspace.Name, keys.Modifiers, ShortcutKeys.Of(workspace.Number))
                    : workspace.Name,
                () => actions.Workspaces.OpenFromMenu(workspace.Number)))
            .ToList();
        IReadOnlyList<MenuEntry> entries = MenuEntry.Grouped(
        [
            saved,
            [new MenuEntry(titles.SaveCurrentWindows, actions.SaveCurrentWindows)],
        ]);
        return new MenuEntry(titles.Workspaces, null, null, entries);
    }
}
