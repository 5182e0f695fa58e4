namespace ObdaRix.Presentation
{
    /// <summary>
    /// AccessWindow.
    /// </summary>
    public sealed partial class AccessWindow : global::Microsoft.UI.Xaml.Window
    {
        /// <summary>
        /// AccessWindow.
        /// </summary>
        public AccessWindow(AccessViewModel viewModel, string title)
        {
            // Assigned before InitializeComponent because the generated x:Bind code reads
            // ViewModel; setting it afterwards would leave the bindings pointing at null.
            ViewModel = viewModel;
            InitializeComponent();
            WindowSetup.Prepare(this, Bindings, title, 480, 600);
        }

        /// <summary>
        /// The view model driving the paywall.
        /// </summary>
        public AccessViewModel ViewModel { get; }
    }
}
