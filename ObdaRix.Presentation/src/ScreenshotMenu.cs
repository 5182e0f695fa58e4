using Microsoft.UI.Xaml.Controls;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// THE SEAM. Everything the shortcut menu NEEDS, and nothing it does not: the workspace
/// reads a feature handle, lists the displays, captures, restores, and opens the
/// Toolbox. Deliberately without Toolbox / AfterCaptureWindow types in the shape, so this
/// stays host-neutral and shareable.
/// </summary>
public sealed record ScreenshotMenuActions(
    Func<ScreenshotsState> State,
    Func<IReadOnlyList<ScreenEntry>> Screens,
    Action<CaptureAction, nint?> Capture,
    Func<bool> HasLastArea,
    Func<bool> HasLastCapture,
    Action RestoreLastCapture,
    Action OpenToolbox);

/// <summary>
/// The SCREENSHOTS item of the workspace's main menu, shared WITH any frontend that quotes
/// that menu: the rebuildable part is the per-open screen list. <see cref="Shape"/> names
/// everything the list depends on, so a fact added to the shape but not to the list fails
/// the watched-fact test instead of leaving a stale menu.
/// </summary>
internal sealed class ScreenshotsMenu
{
    private readonly ScreenshotsText text;
    private readonly ScreenshotMenuActions actions;

    private IReadOnlyList<ScreenEntry> screens;

    public ScreenshotsMenu(ScreenshotsText text, ScreenshotMenuActions actions)
    {
        this.text = text;
        this.actions = actions;
        screens = [];
    }

    /// <summary>
    /// Captured when the menu OPENS because one of this list's own commands can be chosen
    /// while that menu stays open: generating on every shape pass instead tore the list.
    /// </summary>
    public void Opened() => screens = actions.Screens();

    /// <summary>
    /// Any change in this string means the menu must be rebuilt. It reads the screen list taken at
    /// Opened, not a fresh one, so screens plugged in while the menu stays open do not show until
    /// it opens again.
    /// </summary>
    public string Shape(ProFeatureState proFeatures)
    {
        ScreenshotsState state = actions.State();
        // Shortcut values are concatenated without a separator, so two different shortcut sets
        // could in principle yield the same text.
        return $"{state.IsOn}{proFeatures == ProFeatureState.Allowed}{string.Concat(state.Shortcuts.Values)}{string.Join(',', screens.Select(screen => screen.Name))}{actions.HasLastArea()}{actions.HasLastCapture()}";
    }

    /// <summary>Null while OFF, and the ONE Toolbox entry while Pro is not readable.</summary>
    public MenuFlyoutItemBase? Item(ProFeatureState proFeatures)
    {
        ScreenshotsState state = actions.State();
        // While off, no item at all is shown, whatever the Pro state.
        if (!state.IsOn)
        {
            return null;
        }

        // Any Pro state other than READABLE collapses the group to the single locked entry that
        // opens the Toolbox.
        if (proFeatures != ProFeatureState.Allowed)
        {
            return NativeMenu.Item(text.MenuTitleLocked, actions.OpenToolbox);
        }

        MenuFlyoutSubItem group = new() { Text = text.GroupTitle };
        group.Items.Add(Action(CaptureAction.CaptureArea, state));

        // The indexer requires every listed action to have an entry in Shortcuts; a missing key
        // throws here and in Action.
        string captureScreenTitle = text.WithShortcut(text.Action(CaptureAction.CaptureScreen), state.Shortcuts[CaptureAction.CaptureScreen]);
        MenuFlyoutSubItem screens = new() { Text = captureScreenTitle };
        // With an empty screen list the submenu still appears, just with no entries.
        foreach (ScreenEntry screen in this.screens)
        {
            // Each entry closes over its own loop variable, so choosing it captures that screen's
            // monitor.
            screens.Items.Add(NativeMenu.Item(screen.Name, () => actions.Capture(CaptureAction.CaptureScreen, screen.Monitor)));
        }

        group.Items.Add(screens);
        group.Items.Add(Action(CaptureAction.CaptureText, state));
        group.Items.Add(Action(CaptureAction.RecordScreen, state));
        group.Items.Add(new MenuFlyoutSeparator());

        MenuFlyoutItem repeat = Action(CaptureAction.RepeatLastArea, state);
        // Repeat depends on the last area, not the last capture; restore below depends on the last
        // capture.
        repeat.IsEnabled = actions.HasLastArea();
        group.Items.Add(repeat);

        MenuFlyoutItem restore = NativeMenu.Item(text.RestoreLast, actions.RestoreLastCapture);
        restore.IsEnabled = actions.HasLastCapture();
        group.Items.Add(restore);
        return group;
    }

    private MenuFlyoutItem Action(CaptureAction action, ScreenshotsState state) => NativeMenu.Item(
        text.WithShortcut(text.Action(action), state.Shortcuts[action]),
        () => actions.Capture(action, null));
}
