/*
 * Code-behind for an about settings section that shows the app icon, provides a margin helper for
 * bindings, and opens an acknowledgements dialog after notifying the view model.
 */
using H.NotifyIcon;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

public sealed partial class AboutPage : SettingsSection {
    private readonly static Uri AppIconFile = new(Path.Combine(AppContext.BaseDirectory, "Assets", "AppIcon.png"));

    public AboutPage() {
        InitializeComponent();
        AppIcon.Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(AppIconFile);
    }

    /// <summary>
    /// Top margin is 10 when an update line is shown, otherwise 18.
    /// </summary>
    public static Thickness GapUnderUpdateLine(bool hasUpdateLine) => new(0, hasUpdateLine ? 10 : 18, 0, 0);

    protected override void UpdateBindings() => Bindings.Update();

    private async void OnAcknowledgements(object sender, RoutedEventArgs args) {
        // The dialog takes this page's XamlRoot so it opens in the same window.
        Acknowledgements.XamlRoot = XamlRoot;
        ViewModel.About.AcknowledgementsAppeared();
        await Acknowledgements.ShowAsync();
    }
}
