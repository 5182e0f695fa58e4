/*
 * Code-behind for a settings page about displays: it refreshes compiled bindings, then gives the
 * picker its view model, and turns button clicks into view model calls. Smoothness checks and
 * forgetting a display can both wait on a confirmation dialog before acting.
 */
namespace ObdaRix.Presentation;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ObdaRix.Text;
using Windows.UI.ViewManagement;

public sealed partial class DisplaysPage : SettingsSection
{
    public DisplaysPage() => this.InitializeComponent();

    protected override void UpdateBindings()
    {
        // Compiled bindings are refreshed first, and then the picker's view model is set by hand.
        this.Bindings.Update();

        // Bug: https://github.com/microsoft/microsoft-ui-xaml/issues/10103.
        this.Picker.ViewModel = this.ViewModel;
    }

    private void OnSignIn(object sender, RoutedEventArgs args)
        => this.ViewModel.SignIn();

    private async void OnCheckSmoothness(object sender, RoutedEventArgs args)
    {
        // The clicked button's Tag must hold a SmoothnessItem, or this cast throws.
        SmoothnessItem smoothness = (SmoothnessItem)((Button)sender).Tag;

        // The prompt appears only when system animations are off and the card isn't running, and
        // declining it skips the check.
        if (!new UISettings().AnimationsEnabled
            && !smoothness.Card.IsRunning
            && !await Dialogs.ConfirmAsync(
                this.XamlRoot,
                smoothness.Text.MotionTitle,
                smoothness.MotionMessage,
                smoothness.Text.MotionConfirm,
                smoothness.Cancel,
                ContentDialogButton.Primary))
        {
            return;
        }

        smoothness.Check();
    }

    private async void OnForget(object sender, RoutedEventArgs args)
    {
        // Nothing happens unless the shown selection is a DisplayItem.
        if (this.ViewModel.Selection.Shown is not DisplayItem display)
        {
            return;
        }

        SettingsText settings = display.Words.Settings;

        // The display is forgotten only if this dialog confirms.
        if (await Dialogs.ConfirmAsync(
            this.XamlRoot,
            settings.ForgetTitle(display.Name),
            settings.ForgetMessage,
            settings.Forget,
            settings.Cancel,
            ContentDialogButton.Close))
        {
            display.Forget();
        }
    }
}
