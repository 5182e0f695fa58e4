/*
 * Builds the tray menu as a tree of immutable MenuEntry records and turns that tree into WinUI
 * flyout items. NativeMenu walks the tree recursively, giving each entry a separator, a submenu, a
 * toggle or a plain item, and wiring its Run delegate to a command. ProMenuActions gathers the
 * window and desktop operations that the Pro menu calls. ReviewPromptMenu chooses its entries from
 * the review prompt's current step and returns an empty list when there is nothing to ask.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation
{
    /// <summary>
    /// One node of the menu tree. An entry with no Run becomes a disabled item, and a non-null
    /// IsChecked makes it a toggle.
    /// </summary>
    internal sealed record MenuEntry(
        string Title,
        System.Action? Run = null,
        bool? IsChecked = null,
        IReadOnlyList<MenuEntry>? Items = null,
        string Tag = "",
        bool IsSeparator = false)
    {
        /// <summary>
        /// A single shared instance. Its empty title and missing Run make it disabled, and Shape
        /// renders it as "-".
        /// </summary>
        public static MenuEntry Separator { get; } = new("", IsSeparator: true);

        /// Un conteneur sans action et sans enfant reste affiché, mais en gris : c'est ce qui
        /// rend visible un menu qui se serait vidé, plutôt que de le masquer en silence.
        public bool IsEnabled => Run is not null || (Items is { Count: > 0 });

        /// Forme stable et pure du menu.
        public string Shape => IsSeparator
            ? "-"
            : $"{Title}{Tag}{IsChecked}{IsEnabled}[{string.Join(";", Items?.Select(item => item.Shape) ?? Array.Empty<string>())}]";

        /// Enchaîne des sections en séparant les non vides d'un trait, sans jamais laisser
        /// un trait collé à une section vide.
        public static IReadOnlyList<MenuEntry> Grouped(params IReadOnlyList<MenuEntry>[] groups)
        {
            var result = new List<MenuEntry>();
            // Empty groups are filtered out before SelectMany numbers them, so index 0 is the
            // first non-empty group. For example, groups [], [a] and [b, c] give a, -, b, c.
            result.AddRange(groups
                .Where(group => group.Count > 0)
                .SelectMany((group, index) => index == 0 ? group : group.Prepend(Separator)));
            return result.AsReadOnly();
        }
    }

    /// <summary>
    /// Turns MenuEntry trees into WinUI flyout controls.
    /// </summary>
    internal static class NativeMenu
    {
        public static XamlUICommand Command(System.Action action)
        {
            var command = new XamlUICommand();
            // The command parameter and sender are ignored, so the action runs with no arguments.
            command.ExecuteRequested += (_, _) => action();
            return command;
        }

        /// <summary>
        /// Builds a plain item directly, without going through a MenuEntry.
        /// </summary>
        public static MenuFlyoutItem Item(string text, System.Action action) =>
            new() { Text = text, Command = Command(action) };

        /// Le menu natif, construit depuis les entrées.
        public static MenuFlyoutItemBase Build(MenuEntry entry)
        {
            if (entry.IsSeparator)
                return new MenuFlyoutSeparator();

            // A non-empty Items list takes precedence, so that entry's Run and IsChecked are
            // ignored. An empty list falls through and becomes a plain item.
            if (entry.Items is { Count: > 0 } items)
            {
                var submenu = new MenuFlyoutSubItem { Text = entry.Title };
                foreach (var child in items) submenu.Items.Add(Build(child));
                return submenu;
            }

            // A non-null IsChecked, whether true or false, selects the toggle control.
            MenuFlyoutItem item = entry.IsChecked is { } isChecked
                ? new ToggleMenuFlyoutItem { IsChecked = isChecked }
                : new MenuFlyoutItem();
            item.Text = entry.Title;
            // Only Run decides whether the item is enabled here, because entries with children
            // have already returned as submenus.
            item.IsEnabled = entry.Run is not null;
            if (entry.Run is { } run)
                item.Command = Command(() =>
                {
                    run();
                    // After the action runs, the toggle goes back to the value stored in the
                    // entry, so the check mark follows the entry rather than the click until the
                    // menu is rebuilt.
                    if (item is ToggleMenuFlyoutItem toggle) toggle.IsChecked = entry.IsChecked ?? false;
                });
            return item;
        }
    }

    /// Les actions du menu Pro.
    public sealed record ProMenuActions(
        Func<WindowShortcutRow, ShortcutRowState> State,
        Func<nint> MenuTarget,
        System.Action<MoveDirection, nint> Move,
        System.Action<SnapPosition, nint> Snap,
        Func<IReadOnlyList<DesktopToolTarget>> Targets,
        /// Bascule l'écran en / hors incrustation.
        System.Action<InstallationId> PictureInPicture,
        System.Action<InstallationId> ToggleControl,
        System.Action OpenPro,
        WorkspacesActions Workspaces,
        /// Enregistre les fenêtres ouvertes maintenant.
        System.Action SaveCurrentWindows)
    {
        /// <summary>
        /// Targets is wrapped in a lambda, so desktop.Targets is read again on each call.
        /// Picture-in-picture and control toggles always pass false as their second argument.
        /// </summary>
        public static ProMenuActions Of(WindowFeatures windows, ComputerDesktop desktop, System.Action openPro, WorkspacesActions workspaces, System.Action saveCurrentWindows) =>
            new(
                windows.State,
                windows.MenuTarget,
                (direction, window) => windows.Move(direction, window),
                (position, window) => windows.Snap(position, window),
                () => desktop.Targets,
                display => windows.TogglePictureInPicture(display, false),
                display => windows.ToggleControl(display, false),
                openPro,
                workspaces,
                saveCurrentWindows);
    }

    /// Les entrées du menu qui demandent un avis.
    public sealed class ReviewPromptMenu
    {
        private readonly ReviewPromptText words;
        private readonly ReviewPrompt prompt;
        private readonly ComputerIdentity computer;

        public ReviewPromptMenu(ReviewPromptText words, ReviewPrompt prompt, ComputerIdentity computer)
        {
            this.words = words;
            this.prompt = prompt;
            this.computer = computer;
        }

        /// <summary>
        /// Whatever the step, the first entry has no Run, so it shows as a greyed heading. Any
        /// other step yields an empty list, and Grouped then drops that section along with its
        /// separator.
        /// </summary>
        internal IReadOnlyList<MenuEntry> Entries(ComputerStatus status, DateTimeOffset now) =>
            prompt.Step(status.Block, status.Entitlement, now) switch
            {
                ReviewPromptStep.Asking => new MenuEntry[]
                {
                    new(words.Title),
                    new(words.Yes, () => prompt.Answer(true)),
                    new(words.NotReally, () => prompt.Answer(false)),
                },
                ReviewPromptStep.Liked => new MenuEntry[]
                {
                    new(words.Thanks),
                    new(words.LeaveReview, () => prompt.OpenReview()),
                },
                ReviewPromptStep.NotLiked => new MenuEntry[]
                {
                    new(words.Sorry),
                    new(words.SendFeedback, SendFeedback),
                },
                _ => Array.Empty<MenuEntry>(),
            };

        /// <summary>
        /// The mail body includes the app version and the system version.
        /// </summary>
        private void SendFeedback() =>
            prompt.SendFeedback(words.MailSubject, words.MailBody(computer.AppVersion, computer.SystemVersion));
    }
}
