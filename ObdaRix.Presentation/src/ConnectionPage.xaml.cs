using Microsoft.UI.Xaml;

namespace ObdaRix.Presentation;

/// <summary>
/// The "Connection" settings page. Lets the user pick a display and adjust the connection
/// settings of the shown display: quality, network mode and the Thunderbolt preference.
/// </summary>
public sealed partial class ConnectionPage : SettingsSection
{
    public ConnectionPage()
    {
        InitializeComponent();
    }

    protected override void UpdateBindings()
    {
        // Re-evaluates the page's x:Bind expressions against the current ViewModel.
        Bindings.Update();
        // The picker gets no binding in the markup, so it is handed the view model here.
        Picker.ViewModel = ViewModel;
    }
}
