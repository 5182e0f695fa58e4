/*
 * Base class for settings panels: assigning ViewModel stores it, then calls the subclass's
 * UpdateBindings so the bindings read the new model.
 */
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

public abstract class SettingsSection : UserControl
{
    SettingsViewModel viewModel = null!;

    public SettingsViewModel ViewModel {
        get => viewModel;

        set {
            viewModel = value;
            UpdateBindings();
        }
    }

    protected abstract void UpdateBindings();
}
