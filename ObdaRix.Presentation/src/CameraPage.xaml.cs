/*
 * A settings section page that refreshes its compiled bindings when UpdateBindings is called.
 */
namespace ObdaRix.Presentation;

public sealed partial class CameraPage : SettingsSection
{
    public CameraPage()
    {
        this.InitializeComponent();
    }

    protected override void UpdateBindings()
    {
        Bindings.Update();
    }
}
