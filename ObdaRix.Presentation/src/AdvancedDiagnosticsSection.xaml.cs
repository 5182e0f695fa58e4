/*
 * Settings section that loads its markup-defined UI on construction and refreshes compiled
 * bindings when UpdateBindings runs.
 */
namespace ObdaRix.Presentation
{
    public sealed partial class AdvancedDiagnosticsSection : SettingsSection
    {
        public AdvancedDiagnosticsSection()
        {
            this.InitializeComponent();
        }

        protected override void UpdateBindings()
        {
            // Re-evaluates every x:Bind binding, including one-time ones, against current values.
            Bindings.Update();
        }
    }
}
