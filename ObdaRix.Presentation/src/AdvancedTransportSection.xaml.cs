using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Media.Animation;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

using WinRT;

namespace ObdaRix.Presentation
{
    /// <summary>
    /// Transport settings: connection encryption and trusted displays, then
    /// the preferred connection, low latency and smooth motion.
    /// </summary>
    public sealed partial class AdvancedTransportSection
        : SettingsSection
    {
        public AdvancedTransportSection()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Refreshes every x:Bind in the markup, including the one-time bindings, so the text and
        /// the idle state follow the current view model when the base class asks for a refresh.
        /// </summary>
        protected override void UpdateBindings()
        {
            Bindings.Update();
        }

        /// <summary>
        /// Whether the given busy flag is clear — drives switch and button
        /// enablement. Static for <c>x:Bind</c>.
        /// </summary>
        public static bool IsIdle(bool isBusy)
        {
            // Negated here because x:Bind paths cannot apply a logical not, so the encryption
            // switch disables itself while a change is still being applied.
            return !isBusy;
        }

    }
}
