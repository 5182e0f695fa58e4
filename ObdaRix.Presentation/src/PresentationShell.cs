/*
 * Builds the app's presentation layer from one `ShellServices` bundle. The constructor creates the
 * shared helpers (text, readouts, media, display services, account, toolbox, purchase), the
 * screenshot studio, the transfers presenter and the notification-area menu, then subscribes to
 * the service events. Each service event handler goes through `OnUi`, which queues the work on the
 * captured dispatcher and drops it once `Dispose` has run. `Refresh` passes a `ComputerStatus` to
 * the menu, the pattern presenter and any open onboarding, settings or access window, and may open
 * the access or pro-introduction flow. Windows are built lazily into nullable fields and cleared
 * when they close, and `Start` must be called after construction to show the menu.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.UI.Dispatching;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

public sealed partial class PresentationShell : IDisposable
{
	private readonly ShellServices services;
	/// <summary>
	/// Captured from the constructing thread, so the shell must be constructed on the UI thread for
	/// queued work to land there.
	/// </summary>
	private readonly DispatcherQueue ui;
	private readonly Words words;
	private readonly StreamReadouts readouts;
	private readonly DisplayMedia media;
	private readonly DisplayServices displays;
	private readonly AccountActions account;
	private readonly ToolboxActions toolbox;
	private readonly PurchaseViewModel purchase;
	private readonly Action<AnalyticsScreen> appeared;
	private readonly NotificationAreaMenu menu;
	private readonly SmoothnessPatternPresenter patterns;
	private readonly TransfersPresenter transfers;
	private readonly ScreenshotStudio screenshots;
	private readonly CaptureCoordinator captures;
	private OnboardingWindow? onboarding;
	private SettingsWindow? settings;
	private AccessWindow? access;
	/// <summary>
	/// Block seen at the previous `Refresh`; the access window opens automatically only when the
	/// status carries a block that differs from this one.
	/// </summary>
	private AccessBlock? lastBlock;
	/// <summary>
	/// Checked inside queued work and in `OpenAccess` so callbacks already queued before `Dispose`
	/// do not touch closed windows.
	/// </summary>
	private bool isDisposed;

	public PresentationShell(ShellServices services)
	{
		this.ui = DispatcherQueue.GetForCurrentThread();
		this.words = new Words(new ResourceLoaderText());
		this.readouts = new StreamReadouts();
		this.services = services;
		this.media = new DisplayMedia(services.Sound.Choose, services.Camera.Choose);
		this.displays = new DisplayServices(this.words, new StatusLines(this.words), DisplayActions.Of(services.Sessions),
			services.Settings, this.media, this.readouts, SmoothnessActions.Of(services.Sessions));
		this.account = AccountActions.Of(services.Account, services.Entitlement);
		this.toolbox = ToolboxActions.Of(services.Windows, services.Workspaces, services.Power, services.Sessions, services.Files, services.Screenshots);
		this.purchase = new PurchaseViewModel(this.words.Account, this.account, services.System);
		this.appeared = screen => services.Analytics.Record(new AnalyticsEvent.ScreenAppeared(screen));
		this.screenshots = new ScreenshotStudio(services.Screenshots, services.Recordings, this.words, this.appeared);
		// Shared with the menu actions below and with the `MemoryChanged` subscription, so both
		// see the same last area and capture.
		this.captures = this.screenshots.Captures;
		this.transfers = new TransfersPresenter(this.words, services.Settings,
			trigger => services.Analytics.Record(new AnalyticsEvent.TransfersAppeared(trigger)),
			this.OfferTransfers, services.Files.Cancel, services.Files.Clear, services.Files.Prioritize,
			services.Files.ClosedByPerson);
		// This local shadows the `screenshots` field and only feeds the menu; its lambdas read the
		// capture state afresh each time the menu asks.
		var screenshots = new ScreenshotMenuActions(
			() => services.Screenshots.State,
			services.Screenshots.Screens,
			services.Screenshots.Capture,
			() => this.captures.HasLastArea,
			() => this.captures.HasLastCapture,
			this.captures.RestoreLastCapture,
			this.OpenProFromMenu);
		// Update-related menu items depend on the update status at construction; a later change to
		// or from `Disabled` does not rebuild the menu.
		this.menu = new NotificationAreaMenu(this.displays, services.System, services.Updates.Status != UpdateStatus.Disabled,
			this.purchase, this.ShowCheckoutFailure, this.AddDisplay, this.OpenSettings, this.OpenAccess, this.appeared,
			screenshots, ProMenuActions.Of(services.Windows, services.Desktop, this.OpenProFromMenu, services.Workspaces, this.SaveWorkspaceFromMenu), this.OpenTransfers,
			new ReviewPromptMenu(this.words.ReviewPrompt, services.ReviewPrompt, services.Computer));
		this.menu.FollowRecording(this.screenshots.Recorder);
		this.patterns = new SmoothnessPatternPresenter(this.words, this.displays.Smoothness);
		services.Board.Changed += this.OnStatusChanged;
		services.Board.LockedProShortcutPressed += this.OnLockedProShortcutPressed;
		services.Sound.Changed += this.OnSoundChanged;
		services.Camera.Changed += this.OnCameraChanged;
		services.Sessions.ReadoutsChanged += this.OnReadoutsChanged;
		services.Updates.StatusChanged += this.OnUpdateStatusChanged;
		services.Sessions.GraphicsCards.Stored += this.OnGraphicsCardStored;
		services.Windows.Changed += this.OnWindowShortcutsChanged;
		services.Desktop.TargetsChanged += this.OnDesktopTargetsChanged;
		services.Files.Changed += this.OnFilesChanged;
		services.Files.TransfersChanged += this.OnTransfersChanged;
		services.Power.Changed += this.OnProSwitchChanged;
		services.Sessions.SignInScreenChanged += this.OnProSwitchChanged;
		services.Screenshots.Changed += this.OnScreenshotsChanged;
		// Unlike the service handlers, this calls `ShowProItems` directly, without `OnUi`, on
		// whichever thread raises the event.
		this.captures.MemoryChanged += this.menu.ShowProItems;
		// Seeds media with the current sound and camera lists; because the handlers use `OnUi`,
		// this runs only after the constructor returns and the queue drains.
		this.OnSoundChanged(services.Sound.Current);
		this.OnCameraChanged(services.Camera.Current);
	}

	public void Start()
	{
		// Shown directly rather than queued, so `Start` must run on the UI thread.
		this.menu.Show(this.services.Board.Current);
		if (this.services.Account.IsOnboardingOpen)
		{
			this.OpenOnboarding(OnboardingFlow.FirstRun);
		}
		// Returns early if the first-run onboarding was just opened, so the two flows never open
		// together.
		this.OpenProIntroductionIfDue(this.services.Board.Current);
	}

	/// <summary>
	/// While onboarding is open, it is brought forward instead of opening settings.
	/// </summary>
	public void Show() => this.ForwardOnboardingOr(this.OpenSettings);

	public void WorkspacesChanged()
	{
		this.OnUi(() =>
		{
			this.settings?.ViewModel.Toolbox.Workspaces.Reload();
		});
		// Queues a second, separate update that refreshes shortcuts in the toolbox, tour and menu.
		this.OnWindowShortcutsChanged();
	}

	public void AskToSaveWorkspace(WorkspaceNumber number, IReadOnlyList<SavedWindow> windows) => this.OnUi(() =>
		this.OfferWorkspace (number, windows));

	public Task FinishRecordingAsync() => this.screenshots.FinishAsync();

	public void Dispose()
	{
		// Set first so any work still waiting in the dispatcher queue is skipped.
		this.isDisposed = true;
		services.Board.Changed -= this.OnStatusChanged;
		services.Board.LockedProShortcutPressed -= this.OnLockedProShortcutPressed;
		services.Sound.Changed -= this.OnSoundChanged;
		services.Camera.Changed -= this.OnCameraChanged;
		services.Sessions.ReadoutsChanged -= this.OnReadoutsChanged;
		services.Updates.StatusChanged -= this.OnUpdateStatusChanged;
		services.Sessions.GraphicsCards.Stored -= this.OnGraphicsCardStored;
		services.Windows.Changed -= this.OnWindowShortcutsChanged;
		services.Desktop.TargetsChanged -= this.OnDesktopTargetsChanged;
		services.Files.Changed -= this.OnFilesChanged;
		services.Files.TransfersChanged -= this.OnTransfersChanged;
		services.Power.Changed -= this.OnProSwitchChanged;
		services.Sessions.SignInScreenChanged -= this.OnProSwitchChanged;
		services.Screenshots.Changed -= this.OnScreenshotsChanged;
		this.captures.MemoryChanged -= this.menu.ShowProItems;
		this.screenshots.Dispose();
		this.menu.Dispose();
		this.patterns.Close();
		this.transfers.Dispose();
		this.onboarding?.Close();
		this.settings?.Close();
		this.access?.Close();
	}

	private void OnStatusChanged(ComputerStatus status) => this.OnUi(() => this.Refresh(status));

	private void OnWindowShortcutsChanged()
	{
		this.OnUi(() =>
		{
			this.settings?.ViewModel.Toolbox.Refresh();
			this.onboarding?.ViewModel.ProTour.Refresh();
			this.menu.ShowProItems();
		});
	}

	private void OnFilesChanged(IReadOnlyList<DisplayFilesRow> rows) => this.OnUi(() =>
	{
		this.settings?.ViewModel.Toolbox.Files.Show(rows);
		this.onboarding?.ViewModel.ProTour.ShowFiles(rows);
	});

	// The menu only decides whether its item appears at all; this presenter owns the panel.
	private void OfferTransfers(bool isOffered) => this.menu.ShowTransfersItem(isOffered);
	private void OpenTransfers() => this.transfers.Open(true);

	private void OnTransfersChanged(IReadOnlyList<FileTransferRow> rows, bool opensOnItsOwn) => this.OnUi(() =>
		this.transfers.Show(rows, opensOnItsOwn));

	private void OnProSwitchChanged() => this.OnUi(() =>
	{
		this.settings?.ViewModel.Toolbox.Refresh();
		this.onboarding?.ViewModel.ProTour.Refresh();
	});

	private void OnDesktopTargetsChanged() => this.OnUi(this.menu.ShowProItems);

	private void OnScreenshotsChanged() => this.OnUi(() =>
	{
		this.settings?.ViewModel.Toolbox.Screenshots.Refresh();
		this.onboarding?.ViewModel.ProTour.Refresh();
		this.menu.ShowProItems();
	});

	private void OnGraphicsCardStored() => this.OnUi(() =>
		this.settings?.ViewModel.Advanced.ShowStoredGraphicsCard());

	/// <summary>
	/// `readouts` is the same object handed to `DisplayServices`, so updating it here is what the
	/// menu's statistics read.
	/// </summary>
	private void OnReadoutsChanged(IReadOnlyDictionary<InstallationId, StreamReadout> current) => this.OnUi(() =>
	{
		this.readouts.Current = current;
		this.menu.ShowStatistics();
	});

	private void OnSoundChanged(IReadOnlyList<DisplaySound> reports) => this.OnUi(() =>
	{
		// Sound and camera lists feed the display services, so a full `Refresh` with the board's
		// current status follows.
		this.media.Sounds = reports;
		this.Refresh(this.services.Board.Current);
	});

	private void OnCameraChanged(IReadOnlyList<DisplayCamera> reports) => this.OnUi(() =>
	{
		this.media.Cameras = reports;
		this.Refresh(this.services.Board.Current);
	});

	private void OnUpdateStatusChanged(UpdateStatus status, string? foundVersion) => this.OnUi(() =>
		this.settings?.ViewModel.About.ShowUpdate(status, foundVersion));

	private void OnUi(Action change)
	{
		this.ui.TryEnqueue(() =>
		{
			if (!this.isDisposed)
			{
				change();
			}
		});
	}

	/// <summary>
	/// The open windows share one timestamp so they agree on any time-based text.
	/// </summary>
	private void Refresh(ComputerStatus status)
	{
		var now = DateTimeOffset.Now;
		this.menu.Show(status);
		this.patterns.Show(status.Pattern);
		this.onboarding?.ViewModel.Show(status, now);
		this.settings?.ViewModel.Show(status, now);
		this.access?.ViewModel.Show(status.Block);
		// Example: a block going from null to `SignedOut` opens access; later refreshes with
		// `SignedOut` do not reopen it even if it was closed. While onboarding is open nothing
		// opens, but `lastBlock` still updates, so that block will not open access afterwards.
		if (status.Block is { } block && block != this.lastBlock && this.onboarding is null)
		{
			this.OpenAccess(block);
		}
		this.lastBlock = status.Block;
		this.OpenProIntroductionIfDue(status);
	}

	private void OpenProIntroductionIfDue(ComputerStatus status)
	{
		// Requires no open onboarding, the account reporting the introduction due, and a feature
		// on the status.
		if (this.onboarding is not null || !this.services.Account.IsProIntroductionDue || status.ProIntroduction is not { } feature)
		{
			return;
		}
		// Recorded with the account and analytics before the onboarding window opens.
		this.services.Account.ProIntroductionAppeared();
		this.services.Analytics.Record(new AnalyticsEvent.ProIntroductionShown(feature));
		this.OpenOnboarding(OnboardingFlow.ProIntroduction);
	}

	private void AddDisplay() => this.ForwardOnboardingOr(() => this.OpenOnboarding(OnboardingFlow.AddDisplay));

	/// <summary>
	/// Shared guard: an open onboarding window takes precedence over whatever `open` would show.
	/// </summary>
	private void ForwardOnboardingOr(Action open)
	{
		if (this.onboarding is { } existing)
		{
			existing.Activate();
			return;
		}
		open();
	}

	private void OpenSettings()
	{
		// Built once and kept until closed; closing clears the field, so the next call builds a
		// fresh model.
		if (this.settings is null)
		{
			var model = new SettingsViewModel(this.displays, this.account, this.purchase, this.toolbox,
				this.services.System, this.services.Computer, this.appeared,
				this.services.ReviewPrompt);
			model.AddDisplayRequested += this.AddDisplay;
			model.SignInRequested += () => this.OpenAccess(AccessBlock.SignedOut);
			model.Advanced.MenuStatisticsSwitched += () => this.Refresh(this.services.Board.Current);
			this.settings = new SettingsWindow(model);
			WindowSetup.WhenClosed(this.settings, () =>
			{
				model.Account.Close();
				this.settings = null;
			});
			// Events that arrived while no settings window existed were dropped, so the current
			// status and update state are pushed in at creation.
			model.Show(this.services.Board.Current, DateTimeOffset.Now);
			model.About.ShowUpdate(this.services.Updates.Status, this.services.Updates.FoundVersion);
		}
		// Runs for both a new and an existing window.
		this.settings.Activate();
	}

	private void ShowCheckoutFailure()
	{
		this.OpenSettings();
		this.settings?.ShowSection(AnalyticsScreen.SettingsAccount);
	}

	private void OpenProFromMenu() => this.OpenPro(ProMenuSource.Menu);

	/// <summary>
	/// Queued because the event may come from off the UI thread; after opening the toolbox section,
	/// the settings window's handle is passed to `Workspaces.BringToFront`.
	/// </summary>
	private void OnLockedProShortcutPressed() => this.OnUi(() =>
	{
		this.OpenPro(ProMenuSource.Shortcut);
		if (this.settings is { } settings)
		{
			this.services.Workspaces.BringToFront(WindowSetup.Handle(settings));
		}
	});

	private void OpenPro(ProMenuSource source)
	{
		this.services.Analytics.Record(new AnalyticsEvent.ProMenuUsed(ProMenuItem.ShowPro, source));
		this.OpenSettings();
		this.settings?.ShowSection(AnalyticsScreen.SettingsToolbox);
	}

	private async void SaveWorkspaceFromMenu()
	{
		var reading = this.services.Workspaces.Capture(WorkspaceSource.Menu);
		// `Task.WhenAny` on the single task waits for it to finish without rethrowing its
		// exception; only a successful capture is offered.
		await Task.WhenAny(reading);
		if (reading.IsCompletedSuccessfully)
		{
			this.OfferWorkspace(null, reading.Result);
		}
	}

	private async void OfferWorkspace(WorkspaceNumber? number, IReadOnlyList<SavedWindow> windows)
	{
		// An existing settings window is moved here, awaited, before `OpenSettings`.
		if (this.settings is { } settings)
		{
			await this.services.Workspaces.MoveHere(WindowSetup.Handle(settings));
		}
		this.OpenSettings();
		// Checked again because `OpenSettings` creates the window when none existed.
		if (this.settings is { } restored)
		{
			this.services.Workspaces.BringToFront(WindowSetup.Handle(restored));
			restored.ShowSection(AnalyticsScreen.SettingsToolbox);
			restored.ViewModel.Toolbox.Workspaces.OfferSave(number, windows);
		}
	}

	private void ShowSignedIn()
	{
		this.OpenSettings();
		this.settings?.ShowSection(AnalyticsScreen.SettingsAccount);
	}

	private void OpenAccess(AccessBlock block)
	{
		// Also reached from `Refresh` and settings callbacks, which may fire after disposal.
		if (this.isDisposed)
		{
			return;
		}
		// Only one access window exists; a new block updates it in place.
		if (this.access is { } existing)
		{
			existing.ViewModel.Show(block);
			existing.Activate();
			return;
		}
		var model = new AccessViewModel(this.words, this.account, this.purchase, block, this.appeared);
		var window = new AccessWindow(model, this.words.Shell.AppName);
		// Model close and window close are linked both ways so either path clears the field and
		// closes the model.
		model.Closed += () => window.Close();
		model.SignIn.SignedIn += this.ShowSignedIn;
		WindowSetup.WhenClosed(window, () =>
		{
			model.Close();
			this.access = null;
		});
		this.access = window;
		window.Activate();
		// Called after activation, once the field and handlers are in place.
		model.Appeared();
	}
}
