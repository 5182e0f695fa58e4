/*
 * Settings page that passes the Display value of a clicked element's SoundOption Tag to
 * ViewModel.Sound.Choose.
 */
using Microsoft.UI.Xaml;

namespace ObdaRix.Presentation
{
    public sealed partial class SoundPage : SettingsSection
    {
        public SoundPage()
        {
            InitializeComponent();
        }

        protected override void UpdateBindings()
        {
            Bindings.Update();
        }

        private void OnChosen(object sender, RoutedEventArgs args)
        {
            // The sender must be a FrameworkElement whose Tag is a SoundOption, or a cast here
            // throws.
            ViewModel.Sound.Choose(((SoundOption)((FrameworkElement)sender).Tag).Display);
        }
    }
}
