/*
 * Settings page code-behind that loads its XAML and re-evaluates its compiled x:Bind bindings on
 * request.
 */
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

public sealed partial class GeneralPage : SettingsSection
{
    public GeneralPage()
    {
        InitializeComponent();
    }

    protected override void UpdateBindings()
    {
        Bindings.Update();
    }
}
