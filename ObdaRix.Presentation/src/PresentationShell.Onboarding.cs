using ObdaRix.Application;

namespace ObdaRix.Presentation;

public sealed partial class PresentationShell
{
	/// <summary>
	/// Opens the guided walk for a flow. Finishing it finishes setup; closing it, finished or not,
	/// cancels a provider sign-in still waiting, lets go of the held picture and ends any Pro tried
	/// during setup.
	/// </summary>
	private void OpenOnboarding(OnboardingFlow flow)
	{
		var model = new OnboardingViewModel(this.displays, this.account, this.services.System, this.toolbox,
			this.services.Analytics.Record, flow);
		var window = new OnboardingWindow(model, this.words.Shell.AppName);
		model.Finished += () =>
		{
			this.services.Account.FinishOnboarding(model.ShowedProTour);
			window.Close();
		};
		WindowSetup.WhenClosed(window, () =>
		{
			model.SignIn.CancelProvider();
			model.ReleasePicture();
			this.services.Account.OnboardingClosed();
			this.onboarding = null;
		});
		this.onboarding = window;
		// A new window receives the current status at once, since it missed earlier events.
		model.Show(this.services.Board.Current, DateTimeOffset.Now);
		window.Activate();
		// The first step's appearance is reported here; later steps report their own.
		model.Appeared();
	}
}
