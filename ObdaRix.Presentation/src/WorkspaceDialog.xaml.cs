using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using System;
using System.Linq;

using VisualTreeHelper = Microsoft.UI.Xaml.Media.VisualTreeHelper;

namespace ObdaRix.Presentation;

/// <summary>
/// Dialog over which a new or renamed workspace is edited.
/// </summary>
public sealed partial class WorkspaceDialog : ContentDialog
{
    private Grid? hovered;

    /// <summary>
    /// Initializes a dialog over a sheet on its draft copy.
    /// </summary>
    /// <param name="viewModel">Draft copy of the sheet.</param>
    public WorkspaceDialog(WorkspaceSheetViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// Gets the draft copy the dialog edits.
    /// </summary>
    public WorkspaceSheetViewModel ViewModel
    {
        get;
    }

    /// <summary>
    /// Shows the dialog once the root content is loaded, unless another
    /// dialog is already open over it.
    /// </summary>
    /// <param name="content">Root content of the window in which to display.</param>
    /// <param name="sheet">Draft copy of the sheet.</param>
    public static void Show(FrameworkElement content, WorkspaceSheetViewModel sheet)
    {
        if (content.IsLoaded)
        {
            OnLoaded(content, new RoutedEventArgs());
        }
        else
        {
            content.Loaded += OnLoaded;
        }

        void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Detaching first keeps a later Loaded from opening the dialog a second time.
            content.Loaded -= OnLoaded;
            // Only one ContentDialog may be open per XamlRoot at a time, so the request is dropped
            // while another is showing.
            bool popupOpen = VisualTreeHelper
                .GetOpenPopupsForXamlRoot(content.XamlRoot)
                .Any(popup => popup.Child is ContentDialog);
            if (!popupOpen)
            {
                new WorkspaceDialog(sheet)
                {
                    XamlRoot = content.XamlRoot,
                    RequestedTheme = content.ActualTheme
                }.ShowAsync();
            }
        }
    }

    /// <summary>
    /// Equips the name box for immediate entry.
    /// </summary>
    private void OnOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        NameBox.Focus(FocusState.Programmatic);
        NameBox.SelectAll();
    }

    /// <summary>
    /// Reveals or conceals the removal affordance of an application chip.
    /// </summary>
    /// <param name="chip">Background of the chip.</param>
    /// <param name="shown">Whether to reveal the affordance.</param>
    private static void ShowRemove(object chip, bool shown)
    {
        // Assumes the chip template: the icon first, the remove button second.
        if (chip is Grid chipGrid && chipGrid.Children is { Count: 2 } chipChildren &&
            chipChildren[1] is Button remove)
        {
            remove.Opacity = shown ? 1 : 0;
        }
    }

    /// <summary>
    /// Reveals the removal affordance of a hovered chip.
    /// </summary>
    private void OnChipEntered(object sender, PointerRoutedEventArgs args)
    {
        hovered = sender as Grid;
        ShowRemove(sender, true);
    }

    /// <summary>
    /// Conceals the removal affordance unless it is focused.
    /// </summary>
    private void OnChipExited(object sender, PointerRoutedEventArgs args)
    {
        hovered = null;
        // A focused affordance stays visible so keyboard users can still see it after the pointer
        // leaves.
        if (sender is Grid chipGrid && chipGrid.Children is { Count: 2 } chipChildren &&
            chipChildren[1] is Button remove && remove.FocusState is FocusState.Unfocused)
        {
            ShowRemove(sender, false);
        }
    }

    /// <summary>
    /// Reveals the removal affordance while it holds focus.
    /// </summary>
    private void OnRemoveFocus(object sender, RoutedEventArgs args) => ((Button)sender).Opacity = 1;

    /// <summary>
    /// Conceals the affordance unless its chip is still hovered.
    /// </summary>
    private void OnRemoveBlur(object sender, RoutedEventArgs args)
    {
        Button remove = (Button)sender;
        // Staying visible while the pointer still rests on the chip keeps the affordance from
        // flickering when focus leaves by mouse.
        remove.Opacity = ReferenceEquals(remove.Parent, hovered) ? 1 : 0;
    }

    /// <summary>
    /// Removes the chip of the clicked affordance, carrying focus over
    /// to the chip succeeding it, or failing that the name box.
    /// </summary>
    private void OnRemoveClick(object sender, RoutedEventArgs args)
    {
        Button button = (Button)sender;
        if (button.DataContext is not WorkspaceAppChip app)
        {
            return;
        }

        bool focused = button.FocusState is not FocusState.Unfocused;
        // The button's parent is the chip grid and its grandparent the inner repeater; the index
        // must be read before Remove, which takes the element away from the repeater.
        ItemsRepeater? repeater = VisualTreeHelper.GetParent(VisualTreeHelper.GetParent(button))
            as ItemsRepeater;
        int index = repeater?.GetElementIndex(
            (UIElement)button.Parent) ?? -1;
        // The removed chip can no longer raise PointerExited, so the hover reference is dropped
        // here.
        hovered = null;
        app.Remove();

        // Focus is carried over only when the button held it, so a mouse click does not pull focus
        // to another chip.
        if (!focused)
        {
            return;
        }

        // Forces the repeater to realize elements for the shrunken list so TryGetElement can find
        // the chip that slid into the removed slot.
        repeater?.UpdateLayout();
        int count = repeater?.ItemsSourceView?.Count ?? 0;
        // Clamping to count - 1 moves focus to the new last chip when the removed one was last; an
        // empty row falls back to the name box.
        if (count > 0 && repeater!.TryGetElement(Math.Min(index, count - 1)) is Grid succeeding &&
            succeeding.Children is { Count: 2 } succeedingChildren &&
            succeedingChildren[1] is Button remove)
        {
            remove.Focus(FocusState.Keyboard);
        }
        else
        {
            NameBox.Focus(FocusState.Keyboard);
        }
    }

    /// <summary>
    /// Commits the draft copy into the live sheet before the dialog lapses.
    /// </summary>
    private void OnPrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args) =>
        ViewModel.Commit();
}
