using System;
using System.Collections.Generic;
using System.Linq;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// The walk through first setup: it finds a display, tests its link, offers its camera, signs
/// in, shows the Pro tour, and offers to start with the computer. The same walk, shortened,
/// adds another display or introduces Pro.
/// </summary>
public sealed class OnboardingViewModel : Observable
{
    private readonly OnboardingStep[] steps;
    private readonly OnboardingFlow flow;

    // Recorded when the person moves on, finishes, or chooses along the way.
    private readonly Action<AnalyticsEvent> recordEvent;

    private readonly Words words;
    private readonly StatusLines lines;
    private readonly AccountActions account;
    private readonly DisplayMedia media;
    private readonly ISettingsStore settings;

    // Held while setup is on screen and released once; null when no hold was asked for
    // (the Pro introduction) or it has already been released.
    private Action<bool>? holdPicture;

    private HashSet<InstallationId>? passedOver;

    private ComputerStatus current = ComputerStatus.Empty;
    private OnboardingStep step;
    private InstallationId? linkedId;
    private string linkedName = "";

    // When adding a display: one line for each display that was already connected.
    public IReadOnlyList<string> AlreadyConnectedLines { get; private set; } = [];

    // When the connect step was reached, so the wait for the first display can be reported.
    private DateTimeOffset? connectSince;

    public OnboardingViewModel(
        DisplayServices displays,
        AccountActions account,
        SystemActions system,
        ToolboxActions toolbox,
        Action<AnalyticsEvent> recordEvent,
        OnboardingFlow flow = OnboardingFlow.FirstRun)
    {
        this.flow = flow;
        steps = StepsOf(flow);
        step = steps[0];
        connectSince = step == OnboardingStep.Connect ? DateTimeOffset.Now : null;

        words = displays.Words;
        lines = displays.Lines;
        Text = words.Onboarding;
        this.account = account;
        media = displays.Media;
        settings = displays.Settings;
        this.recordEvent = recordEvent;

        HoldPicture(displays.Actions);

        Displays = new DisplayList(displays, listsNearby: true);
        Startup = new StartupSwitch(system, words.Settings);
        ArrangeDisplays = BusyAction.Opening(system.OpenDisplaySettings, words.Settings.OpenFailed);
        SignIn = new SignInViewModel(words, account);
        ProTour = new ProTourViewModel(words, toolbox, IsProIntroduction);
        Upgrade = PurchaseViewModel.Upgrade(account, words.Account, ProUpgradeEntryPoint.ProIntroduction);

        SignIn.SignedIn += OnSignedIn;
        SignIn.PropertyChanged += OnSignInChanged;
    }

    public bool IsProIntroduction => flow == OnboardingFlow.ProIntroduction;
    public bool ShowsDots => steps.Length > 1;

    private bool AddsDisplay => flow == OnboardingFlow.AddDisplay;

    private static OnboardingStep[] StepsOf(OnboardingFlow flow) => flow switch
    {
        OnboardingFlow.AddDisplay => AddDisplaySteps,
        OnboardingFlow.ProIntroduction => [OnboardingStep.ProTour],
        _ => AllSteps,
    };

    // Adding a display passes over the ones already being used when it opened: they stay out of
    // the list for good, and those still connected are named above it.
    private ComputerStatus PassOverConnected(ComputerStatus status)
    {
        var trying = status.Displays.Where(display => display.Session.Phase.IsTrying).ToList();
        // Captured on the first status only: displays trying at that moment form the pass-over
        // set, and later arrivals are never added to it.
        var passed = passedOver ??= trying.Select(display => display.Id).ToHashSet();
        // A passed-over display that stops trying leaves the set, so if it comes back it is listed
        // like any new display. For example, {A, B} passed over and only B still trying leaves
        // {B}.
        passed.IntersectWith(trying.Select(display => display.Id));

        AlreadyConnectedLines = trying
            .Where(display => passed.Contains(display.Id) && display.Session.Phase.IsConnected)
            .Select(display => Text.AlreadyConnected(display.Name))
            .ToList();

        // The list shown and everything derived from `current` (first reached, test state) see
        // only displays not passed over.
        return status with
        {
            Displays = status.Displays.Where(display => !passed.Contains(display.Id)).ToList(),
        };
    }

    public event Action? Finished;

    public OnboardingText Text { get; }
    public AccountText AccountText => words.Account;
    public DisplayList Displays { get; }
    public SignInViewModel SignIn { get; }
    public int StepCount => steps.Length;
    public OnboardingStep Step
    {
        get => step;
        private set => Set(ref step, value);
    }
    public int StepIndex => Array.IndexOf(steps, step);

    // A person whose free hour has ended is asked to sign in again from the page they are on,
    // while looking for a display or testing its link.
    public bool AsksToSignIn =>
        current.Block == AccessBlock.PictureTimeUsedUp
        && step is OnboardingStep.Connect or OnboardingStep.SpeedTest;

    public bool IsConnect => step == OnboardingStep.Connect && !AsksToSignIn;
    public bool IsSpeedTest => step == OnboardingStep.SpeedTest && !AsksToSignIn;
    public bool IsCamera => step == OnboardingStep.Camera;
    public bool IsAccount => step == OnboardingStep.Account;
    public bool IsDone => step == OnboardingStep.Done;

    /// <summary>
    /// The first step of the flow and Done have no step to return to.
    /// </summary>
    public bool CanGoBack => step != steps[0] && step != OnboardingStep.Done;

    // Going back off the account step is how someone who had not decided abandons the
    // sign in stage — but never while one is running, whose work already belongs to it.
    // A sign in waiting on the provider is precisely the point where back is how the
    // person recovers.
    public bool IsBackEnabled => !IsAccount || !SignIn.IsWorking || SignIn.IsWaitingForProvider;

    // The account step writes no button of its own: its choices are what finish or move it on.
    public bool ShowsPrimary => step != OnboardingStep.Account;

    public string PrimaryTitle => step switch
    {
        OnboardingStep.Done => Text.Done,
        OnboardingStep.ProTour when IsProIntroduction => Text.Done,
        OnboardingStep.Camera when !turnedOnCamera => Text.TurnOnCamera,
        _ => Text.Continue,
    };
    public bool ShowsNotNow => step == OnboardingStep.Camera && !turnedOnCamera;

    /// <summary>
    /// The connect and test steps refuse to continue while the sign-in request replaces them,
    /// because IsConnect and IsSpeedTest are false then.
    /// </summary>
    public bool CanContinue => step switch
    {
        OnboardingStep.Connect => IsConnect && FirstReached() is not null,
        OnboardingStep.SpeedTest => IsSpeedTest
            && TestState is SpeedTestState.Finished or SpeedTestState.Failed,
        OnboardingStep.Camera => turnedOnCamera
            || LinkedCamera is not null and not CameraFact.NotConnected,
        _ => true,
    };

    public string Title => step switch
    {
        OnboardingStep.Welcome => Text.WelcomeTitle,
        OnboardingStep.Connect when AsksToSignIn => AccountText.FreeHourEnded,
        OnboardingStep.Connect when Displays.Items.Count > 0 => Text.ChooseTitle,
        OnboardingStep.Connect when AlreadyConnectedLines.Count > 0 => Text.LookingForAnother,
        OnboardingStep.Connect => words.Shell.Looking,
        OnboardingStep.SpeedTest when AsksToSignIn => AccountText.FreeHourEnded,
        OnboardingStep.SpeedTest => TestLines().Title,
        OnboardingStep.Camera => Text.CameraTitle(linkedName),
        OnboardingStep.Account => SignIn.Title,
        OnboardingStep.ProTour => ProTour.Title,
        _ when IsWithoutDisplay => Text.LaterDoneTitle,
        _ => Text.DoneTitle(linkedName),
    };

    public string Message => step switch
    {
        OnboardingStep.Welcome => Text.WelcomeMessage,
        OnboardingStep.Connect when AsksToSignIn => AccountText.SignInToKeepUsing,
        OnboardingStep.Connect when Displays.Items.Count == 0 && current.IPv6OffAdapter is { } name
            => words.Status.IPv6OffOnAdapterFix(name),
        OnboardingStep.Connect => Text.LookingMessage,
        OnboardingStep.SpeedTest when AsksToSignIn => AccountText.SignInToKeepUsing,
        OnboardingStep.SpeedTest => TestLines().Message,
        OnboardingStep.Camera => Text.CameraMessage,
        OnboardingStep.Account => SignIn.Message,
        OnboardingStep.ProTour => ProTour.Line,
        _ when IsWithoutDisplay => Text.LaterDoneMessage,
        _ => Text.DoneMessage,
    };
    public bool HasMessage => Message.Length > 0;

    public string HeroGlyph => step switch
    {
        // A display: the picture the whole app is about.
        OnboardingStep.Welcome => "\uE7F4",
        OnboardingStep.Connect when AsksToSignIn => "\uE77B",
        OnboardingStep.SpeedTest when AsksToSignIn => "\uE77B",
        OnboardingStep.Camera => "\uE8B8",
        // A sign-in handed to the browser shows its own glyph while the person is away.
        OnboardingStep.Account => SignIn.IsWaitingForProvider
            ? "\uE715" : "\uE77B",
        _ => "",
    };
    public bool HasHeroGlyph => HeroGlyph.Length > 0;
    public LinkAppearance? Link => step switch
    {
        OnboardingStep.Connect when AsksToSignIn => null,
        OnboardingStep.Connect => ConnectLink(),
        OnboardingStep.SpeedTest when AsksToSignIn => null,
        OnboardingStep.SpeedTest => TestState switch
        {
            SpeedTestState.Running => LinkAppearance.Measuring,
            SpeedTestState.Finished { Result: var result } => LinkAppearance.Of(result.Measurement.Link),
            SpeedTestState.Failed => LinkAppearance.Problem,
            _ => LinkAppearance.NotConnected,
        },
        _ => null,
    };
    public bool HasLink => Link is not null;

    public bool IsTestRunning => IsSpeedTest && TestState is SpeedTestState.Running;
    public double TestProgress => TestState is SpeedTestState.Running running
        ? running.Fraction * 100 : 0;

    public string LiveRate => TestState is SpeedTestState.Running { LiveRate: { } rate }
        ? Text.Speed(rate) : "";

    public bool HasLiveRate => IsTestRunning && LiveRate.Length > 0;
    public bool HasTestResult => IsSpeedTest && TestState is SpeedTestState.Finished;
    public bool ShowsTestButton => IsSpeedTest && TestState is null or SpeedTestState.NotTested or SpeedTestState.Failed;
    public string TestButtonTitle => TestState is SpeedTestState.Failed
        ? Text.TestAgain : Text.TestNow;
    public bool CanTest => LinkedItem?.CanTest ?? false;
    public IReadOnlyList<QualityOption> Qualities => LinkedItem?.Qualities ?? [];
    public string LevelDescription => string.Join('\n', Qualities
        .Where(option => option.IsSelected || option.IsUnavailable)
        .Select(option => option.Description));

    public bool HasWifiHint => TestState is SpeedTestState.Finished { Result.Measurement.Link: LinkKind.Wifi };
    public string WifiHint => words.Quality.WifiStutters;
    public bool ShowsCameraLine => IsCamera && turnedOnCamera;
    public string CameraLine => lines.Camera(LinkedCamera, linkedName);

    // While the camera just turned on is not ready yet.
    public bool IsSettingUpCamera => ShowsCameraLine
        && LinkedCamera is null or CameraFact.Off or CameraFact.SettingUp;

    public StartupSwitch Startup { get; }
    public BusyAction ArrangeDisplays { get; }

    /// <summary>
    /// Keyed on linkedId, so with no display chosen there is no test state and the test step shows
    /// the not-tested lines.
    /// </summary>
    private SpeedTestState? TestState =>
        current.Displays.FirstOrDefault(display => linkedId is { } id && display.Id == id)?.SpeedTest;

    private DisplayItem? LinkedItem =>
        Displays.Items.FirstOrDefault(item => linkedId is { } id && item.Id == id);

    private CameraFact? LinkedCamera =>
        media.Cameras.FirstOrDefault(camera => linkedId is { } id && camera.Display == id)?.Fact;

    /// <summary>
    /// Order matters: current must be set and the list shown before FirstReached, LinkedCamera and
    /// the page properties are read below.
    /// </summary>
    public void Show(ComputerStatus status, DateTimeOffset now)
    {
        // Must run before current is assigned so that nothing below ever sees a passed-over
        // display.
        if (AddsDisplay)
        {
            status = PassOverConnected(status);
        }

        current = status;
        Displays.Show(status, now);
        ProTour.Show(status, now);

        // A display that comes along after setting up later becomes the one being set up.
        if (setsUpLater && linkedId is null)
        {
            linkedId = FirstReached()?.Id;
        }
        if (status.Displays.FirstOrDefault(display => linkedId is { } id && display.Id == id) is { } display)
        {
            linkedName = display.Name;
        }

        // Edge detection: "displayJustReached" is true only on the status where a display is first reached
        // after none was, so a display that stays connected moves the walk on once.
        var found = FirstReached() is not null;
        var displayJustReached = found && !wasReached;
        wasReached = found;

        // Same edge detection for the camera: only the switch into Ready or InUse counts.
        var cameraReady = LinkedCamera is CameraFact.Ready or CameraFact.InUse;
        var cameraJustReady = cameraReady && !wasCameraReady;
        wasCameraReady = cameraReady;

        // Reported once, because connectSince is cleared here and only set again when the walk
        // returns to Connect.
        if (displayJustReached && IsConnect && connectSince is { } since)
        {
            connectSince = null;
            recordEvent(new AnalyticsEvent.DisplayFound(
                FirstReached()?.Session is { Phase: ComputerSessionPhase.Connected { Details.Link: var link } }
                    ? link : default,
                AnalyticsBuckets.Wait(now - since)));
        }

        // A display found on the connect step, or a camera that became ready after it was
        // turned on, moves the walk on by itself.
        if (displayJustReached && IsConnect || cameraJustReady && ShowsCameraLine)
        {
            // Continue raises the page itself through Go, so the else branch covers the case where
            // the step does not change.
            Continue();
        }
        else
        {
            RaisePage();
        }
    }

    public void Continue()
    {
        InstallationId? next;
        switch (step)
        {
            // The display reached first becomes the one being set up; if none is reached the id is
            // cleared and later steps treat the walk as without a display.
            case OnboardingStep.Connect:
                var reached = FirstReached();
                next = reached?.Id;
                var name = reached?.Name ?? "";
                linkedId = next;
                linkedName = name;
                break;
            // The first press on the camera step turns the camera on instead of leaving; Show
            // moves the walk on once it is ready.
            case OnboardingStep.Camera when !turnedOnCamera && linkedId is { } display:
                const bool wanted = true;
                turnedOnCamera = wanted;
                recordEvent(new AnalyticsEvent.OnboardingCameraChosen(wanted));
                media.ChooseCamera(display, wanted);
                // Stay on the step until the camera is ready.
                RaisePage();
                return;
            case OnboardingStep.ProTour when IsProIntroduction:
                recordEvent(new AnalyticsEvent.OnboardingStepCompleted(step, flow));
                Finished?.Invoke();
                return;
            case OnboardingStep.ProTour:
                recordEvent(new AnalyticsEvent.OnboardingProStepFinished(null, ProTour.FilesChoice));
                break;
            // Done leaves the walk through Finished and not through Advance, so no further step is
            // looked for.
            case OnboardingStep.Done:
                recordEvent(new AnalyticsEvent.OnboardingStepCompleted(step, flow));
                recordEvent(AddsDisplay
                    ? new AnalyticsEvent.DisplayAdded()
                    : new AnalyticsEvent.OnboardingFinished(Startup.IsOn));
                Finished?.Invoke();
                return;
            default:
                Advance(Next());
                return;
        }
        Advance(Next());
    }

    public void NotNow()
    {
        Advance(Next());
    }

    public void Back()
    {
        // Applies is checked again at the moment of going back, so steps that no longer apply are
        // skipped. Throws if no earlier step applies, which the first step never needs because
        // CanGoBack is false there.
        Go(steps.Take(StepIndex).Last(Applies));
    }

    public void GoToAccount()
    {
        Go(OnboardingStep.Account);
    }

    public void TestConnection()
    {
        LinkedItem?.TestConnection();
    }

    public void Appeared()
    {
        recordEvent(new AnalyticsEvent.OnboardingStepAppeared(step, flow));
    }

    /// <summary>
    /// Throws if no later step applies; the walk relies on Done always applying, through the
    /// default arm of Applies.
    /// </summary>
    private OnboardingStep Next() => steps.Skip(StepIndex + 1).First(Applies);

    // A display that is being set up later visits neither the speed test nor the camera — setting it
    // up at all is what this step exists to postpone, and measuring a link and pointing a camera
    // are both part of setting it up.
    private bool Applies(OnboardingStep candidate) => candidate switch
    {
        // Once the camera step has been shown it stays in the walk, so going back finds it.
        OnboardingStep.Camera => !setsUpLater && (showedCamera || CameraApplies()),
        OnboardingStep.SpeedTest => !setsUpLater,
        OnboardingStep.Account => !AddsDisplay && account.Snapshot() is null,
        OnboardingStep.ProTour => ProTourApplies(),
        _ => true,
    };

    // The camera step is offered only for a display that does not use a camera yet and has
    // one that is off or unavailable for a reason the person can fix.
    private bool CameraApplies() =>
        current.Block != AccessBlock.PictureTimeUsedUp
        && linkedId is { } display
        && !settings.Read(ComputerCamera.UsesCamera(display))
        && media.Cameras.Any(camera => camera.Display == display && !camera.IsTurnedOffOnDisplay
            && camera.Fact is CameraFact.Off or CameraFact.Unavailable
                {
                    // Only these causes make the camera count as unavailable-but-fixable; any
                    // other cause keeps the step out of the walk.
                    Cause: CameraUnavailableCause.Suspended
                        or CameraUnavailableCause.NotAllowed
                        or CameraUnavailableCause.DisplayNeedsUpdate
                });

    /// <summary>
    /// Pairing, securing and connecting count as reached as well as connected, so a display can be
    /// chosen before its link is fully up.
    /// </summary>
    private DisplayStatus? FirstReached() => current.Displays.FirstOrDefault(display =>
        display.Session.Phase.IsConnected
        || display.Session.Phase is ComputerSessionPhase.Connecting
            { Step: ConnectingStep.ExchangingGreetings or ConnectingStep.MeasuringLink or ConnectingStep.HeldForSetup }
    );

    // A connected display shows its link; one still connecting, or a list still working
    // toward one, shows connecting.
    private LinkAppearance ConnectLink()
    {
        if (FirstReached() is { Session: { Phase: ComputerSessionPhase.Connected { Details: var details } } })
        {
            return LinkAppearance.Of(details.Link);
        }

        if (FirstReached() is not null)
        {
            return LinkAppearance.Connecting;
        }

        // An empty list, or one with any item still in progress, reads as connecting; only a
        // settled, non-empty list reads as not connected.
        return Displays.Items.Count > 0 && !Displays.Items.Any(item => item.ShowsProgress)
            ? LinkAppearance.NotConnected : LinkAppearance.Connecting;
    }

    private (string Title, string Message) TestLines()
    {
        if (TestState is SpeedTestState.Finished finished)
        {
            return (lines.Verdict(finished.Result), lines.Measured(finished.Result.Measurement));
        }

        // Uses the wall clock and not the `now` passed to Show, so timing in these lines can
        // differ slightly from the list.
        var card = lines.TestResult(TestState ?? new SpeedTestState.NotTested(), linkedName, DateTimeOffset.Now);
        return (card.Title, card.Detail);
    }

    // Offered while looking for a display and none can be chosen yet.
    public bool ShowsSetUpLater => !AddsDisplay && IsConnect && !CanContinue;
    public bool IsWithoutDisplay => !AddsDisplay && linkedId is null;
    public bool ShowsArrangeDisplays => !IsWithoutDisplay;

    // Going on without a display skips the steps that would set one up.
    public void SetUpLater()
    {
        // Guarding on the same condition the button uses keeps a late call from skipping setup
        // once a display can be chosen.
        if (!ShowsSetUpLater)
        {
            return;
        }

        recordEvent(new AnalyticsEvent.OnboardingDisplayLater(step, Displays.Items.Count > 0));

        // Set before Next so that Applies already leaves out the speed test and camera.
        setsUpLater = true;
        connectSince = null;
        Go(Next());
    }

    public bool ShowedProTour { get; private set; }
    public bool IsProTour => step == OnboardingStep.ProTour;

    public ProTourViewModel ProTour { get; }
    public BusyAction Upgrade { get; }
    public bool OffersUpgrade => ProTour.IsLocked;

    // The tour has the whole window: no hero area is drawn over it.
    public bool ShowsHeroArea => !IsProTour;

    // Signing in with no display chosen and none set up later goes back to looking for one;
    // otherwise the walk carries on.
    private void OnSignedIn() =>
        Advance(linkedId is not null || setsUpLater ? Next() : OnboardingStep.Connect);

    // Once shown, the tour stays in the walk so going back finds it.
    private bool ProTourApplies() => ShowedProTour
        ? true
        : current.ProFeatures == ProFeatureState.Upgradable
            || current.Block is null
            && account.Snapshot() is null;

    // Records the visit before the page is shown.
    private void ShowProTour(OnboardingStep next)
    {
        if (next == OnboardingStep.ProTour)
        {
            ShowedProTour = true;
            ProTour.Refresh();
            account.ProPageShown();
        }
    }

    private void OnSignInChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (IsAccount && args.PropertyName is "Title" or "Message")
        {
            RaisePage();
        }
        else if (args.PropertyName == "IsWorking")
        {
            Raise(nameof(IsBackEnabled));
        }
    }

    private bool wasReached;
    private bool wasCameraReady;
    private bool showedCamera;
    private bool turnedOnCamera;
    private bool setsUpLater;

    private void HoldPicture(DisplayActions actions)
    {
        // The Pro introduction shows no display, so it takes no hold; ReleasePicture is then a
        // no-op.
        if (flow != OnboardingFlow.ProIntroduction)
        {
            holdPicture = actions.HoldPictureForSetup;
            holdPicture(true);
        }
    }

    // Dropping the hold once released means a second call releases nothing.
    public void ReleasePicture()
    {
        holdPicture?.Invoke(false);
        holdPicture = null;
    }

    // Every step in order; adding a display starts past the welcome.
    private static readonly OnboardingStep[] AllSteps = Enum.GetValues<OnboardingStep>();
    private static readonly OnboardingStep[] AddDisplaySteps =
        AllSteps[1..] // Welcome never first.
            .Where(candidate => candidate != OnboardingStep.ProTour)
            .ToArray(); // Adding a display skips the Pro tour.

    // Moves the person off the step they are leaving toward `next`, recording what they saw and
    // what they chose on the way out.
    private void Advance(OnboardingStep next)
    {
        recordEvent(new AnalyticsEvent.OnboardingStepCompleted(step, flow));
        if (step == OnboardingStep.Camera && !turnedOnCamera)
        {
            recordEvent(new AnalyticsEvent.OnboardingCameraChosen(false));
        }
        // The wait clock runs only while the walk is on Connect; any other destination stops it.
        connectSince = next == OnboardingStep.Connect ? DateTimeOffset.Now : null;
        Go(next);
    }

    private void Go(OnboardingStep next)
    {
        // Going to the current step does nothing, so no appearance is recorded twice and SignIn is
        // not restarted.
        if (next == step)
        {
            return;
        }

        // The hold is dropped on reaching the account or done step; a later call to ReleasePicture
        // finds nothing to release.
        if (next is OnboardingStep.Account or OnboardingStep.Done)
        {
            ReleasePicture();
        }

        // These flags are updated before Step changes so that Applies and the tour state are
        // current when the page is raised.
        showedCamera |= next == OnboardingStep.Camera;
        setsUpLater &= next != OnboardingStep.Connect; // Back to choosing is back to setting up now.
        ShowProTour(next);
        Step = next;
        if (next == OnboardingStep.Account)
        {
            SignIn.Restart();
        }
        RaisePage();
        Appeared();
    }

    /// <summary>
    /// An empty property name tells bindings that every property may have changed.
    /// </summary>
    private void RaisePage() => Raise("");
}
