using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using System.Threading.Tasks;

namespace ObdaRix.Presentation;

/// <summary>
/// Helpers for modal confirmation dialogs; every dialog is tied to the caller's XamlRoot so it
/// opens in that window.
/// </summary>
internal static class Dialogs
{
    // Asynchronously shows a yes/no confirmation dialog with the given root, title, message, and button labels.
    public static async Task<bool> ConfirmAsync(
        XamlRoot root,
        string title,
        string message,
        string confirm,
        string cancel,
        ContentDialogButton defaultButton = ContentDialogButton.Close)
    {
        ContentDialogResult result = await Confirmation(root, title, message, confirm, cancel, defaultButton).ShowAsync();
        // Only the confirm button yields true; cancel, Escape or closing the dialog all return
        // false.
        return result == ContentDialogResult.Primary;
    }

    // Builds a confirmation dialog populated with the given content, themed consistently and configured with the supplied button labels.
    public static ContentDialog Confirmation(
        XamlRoot root, string title, string message, string confirm, string cancel, ContentDialogButton defaultButton = ContentDialogButton.Close)
    {
        var dialog = new ContentDialog();
        dialog.XamlRoot = root;
        // Copies the host content's actual theme, so the dialog matches a page whose theme differs
        // from the app's.
        dialog.RequestedTheme = ((FrameworkElement)root.Content).ActualTheme;
        dialog.Title = title;
        dialog.Content = message;
        dialog.PrimaryButtonText = confirm;
        dialog.CloseButtonText = cancel;
        dialog.DefaultButton = defaultButton;
        return dialog;
    }
}
