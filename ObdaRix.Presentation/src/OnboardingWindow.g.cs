namespace ObdaRix.Presentation
{
    public sealed partial class OnboardingWindow : global::Microsoft.UI.Xaml.Window
    {
        public OnboardingWindow(OnboardingViewModel viewModel, global::System.String title)
        {
            ViewModel = viewModel;
            InitializeComponent();
            WindowSetup.Prepare(this, Bindings, title, 780, 560);

            if (this.AppWindow.Presenter is global::Microsoft.UI.Windowing.OverlappedPresenter presenter)
            {
                presenter.IsResizable = false;
                presenter.IsMaximizable = false;
            }

            WindowSetup.RefreshOnActivation(this, viewModel.Startup);
        }

        public OnboardingViewModel ViewModel { get; }
    }
}
