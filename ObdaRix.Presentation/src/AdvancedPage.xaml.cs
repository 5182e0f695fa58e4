using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using ObdaRix.Text;
using Windows.Storage.Pickers;
using WinRT;

namespace ObdaRix.Presentation;

/// <summary>
/// Explicit controls shown in the Advanced section of Settings: display-target picker,
/// encoding preferences, transport and diagnostics options, and reset-to-defaults action.
/// </summary>
public sealed partial class AdvancedPage : SettingsSection
{
    public AdvancedPage()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Refreshes generated section bindings and forwards the current view model to all nested sections.
    /// </summary>
    protected override void UpdateBindings()
    {
        // Bindings.Update re-evaluates this page's one-time x:Bind expressions.
        Bindings.Update();

        // Nested sections don't take part in this page's compiled bindings, so each one is handed
        // the view model explicitly; a section added to the XAML but left out here never receives
        // it.
        Picker.ViewModel = this.ViewModel;
        EncodingSection.ViewModel = this.ViewModel;
        TransportSection.ViewModel = this.ViewModel;
        DiagnosticsSection.ViewModel = this.ViewModel;
    }
}
