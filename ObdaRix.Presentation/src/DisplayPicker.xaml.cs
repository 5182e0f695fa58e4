/*
 * Settings section page that refreshes its compiled x:Bind bindings through the UpdateBindings
 * override.
 */
using Microsoft.UI.Xaml;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

public sealed partial class DisplayPicker : SettingsSection
{
    public DisplayPicker()
    {
        InitializeComponent();
    }

    protected override void UpdateBindings() => Bindings.Update();
}
