/*
 * Holds the bindable state of one installation's row. The constructor takes its collaborators from
 * DisplayServices, builds one QualityOption per entry of QualityLevels.All along with the
 * smoothness and speed-test cards, and shows an idle, not-started row. Update receives each new
 * DisplayStatus and stores the session phase in a field that IsLinked and ShowStatistics read
 * later. User actions such as Choose, setting Brightness or Connect go to DisplayActions, and the
 * row changes only when a later Update brings the new state. Backing fields change through
 * Observable's Set, and derived properties are raised by hand next to the values they depend on.
 */
namespace ObdaRix.Presentation;

using ObdaRix.Application;
using ObdaRix.Domain;

public sealed class DisplayItem : Observable
{
    public DisplayItem(InstallationId id, string name, DisplayServices services)
    {
        var words = services.Words;
        settings = services.Settings;
        lines = services.Lines;
        actions = services.Actions;
        media = services.Media;
        readouts = services.Readouts;
        Id = id;
        Name = name;
        Words = words;
        // The options are created once and kept for the item's lifetime, and ShowQuality changes
        // them in place. Each option is given Choose as its callback, so a pick in the list comes
        // back through Choose.
        Qualities = [.. QualityLevels.All.Select(level =>
            new QualityOption(level, words.Quality.Name(level), words.Shell.RecommendedTag,
                id.ToString(), Choose))];
        Smoothness = new(id, words, new(words, lines), services.Smoothness);
        SpeedTest = new(words.Shell.SpeedTestTitle, words.Shell.Stop, StopTest,
            words.Shell.TestConnection, TestConnection, null, "");
        // The first row is Idle with NotStarted, the same value the phase field starts with, so
        // bindings have text before the first Update arrives.
        DisplayRowStatus newState = new DisplayRowStatus.Session(new ComputerSessionPhase.Idle(new IdleReason.NotStarted()));
        Show(newState, false, lines.Line(newState, name, false),
            lines.Line(newState, name, true));
    }

    public InstallationId Id { get; }
    public SmoothnessItem Smoothness { get; }
    public ResultCardItem SpeedTest { get; }
    public QualityLevel? SlowdownLevel { get; private set; }
    public bool HasSuggestion => suggested is not null;
    public Words Words { get; }
    public string Name { get; private set; }
    public IReadOnlyList<QualityOption> Qualities { get; }

    public bool PrefersThunderbolt
    {
        // The getter reads the settings store, but the setter only asks DisplayActions to change
        // the link preferences and raises nothing. The new value therefore shows once the store
        // holds it and the property is read again.
        get => settings.Read(ComputerSettings.PrefersThunderbolt(Id));
        set
        {
            // An unchanged value sends no preference change.
            if (value != PrefersThunderbolt)
            {
                actions.ChangeLinkPreferences(Id,
                    preferences => preferences with { PrefersThunderbolt = value });
            }
        }
    }

    public bool AllowsNetworkMode
    {
        get => settings.Read(ComputerSettings.AllowsNetworkMode(Id));
        set
        {
            if (value != AllowsNetworkMode)
            {
                actions.ChangeLinkPreferences(Id,
                    preferences => preferences with { AllowsNetworkMode = value });
            }
        }
    }

    /// <summary>
    /// Only ShowDevice changes device, and it raises these device-dependent properties together.
    /// </summary>
    public bool ShowsThunderboltPreference => device == DisplayDevice.Mac;

    public string NetworkTitle => device == DisplayDevice.Mac
        ? Words.Settings.AllowNetwork
        : Words.Settings.AllowWiFi;

    public string NetworkCaption => device == DisplayDevice.Mac
        ? Words.Settings.AllowNetworkCaption
        : Words.Settings.AllowWiFiCaption;

    /// <summary>
    /// Any device other than Mac or IPhone gets the last glyph.
    /// </summary>
    public string Glyph => device switch
    {
        DisplayDevice.Mac => "\uE7F4",
        DisplayDevice.IPhone => "\uE8EA",
        _ => "\uE70A",
    };

    public string Line { get => line; private set => Set(ref line, value); }
    public bool NeedsAttention
    {
        get => needsAttention;
        // IsSecondaryLine is computed from needsAttention, so it is raised whenever this setter
        // runs.
        private set { Set(ref needsAttention, value); Raise(nameof(IsSecondaryLine)); }
    }

    public bool IsSecondaryLine => !needsAttention;
    public bool OffersSignIn { get => offersSignIn; private set => Set(ref offersSignIn, value); }
    public string CompactLine { get => compactLine; private set => Set(ref compactLine, value); }
    public bool IsConnected { get => isConnected; private set => Set(ref isConnected, value); }
    public bool IsTrying { get => isTrying; private set => Set(ref isTrying, value); }
    public bool CanConnect { get => canConnect; private set => Set(ref canConnect, value); }
    public bool IsStartFailed { get => isStartFailed; private set => Set(ref isStartFailed, value); }
    public bool NeedsTrust { get => needsTrust; private set => Set(ref needsTrust, value); }
    public bool OffersContinueOverNetwork
    {
        get => offersContinueOverNetwork;
        private set => Set(ref offersContinueOverNetwork, value);
    }
    public bool ShowsProgress { get => showsProgress; private set => Set(ref showsProgress, value); }
    public bool HasQuality { get => hasQuality; private set => Set(ref hasQuality, value); }
    public bool IsTesting => SpeedTest.IsRunning;
    /// <summary>
    /// Nothing raises CanTest on its own, so Show and ShowSpeedTest raise it after IsConnected or
    /// the test state changes.
    /// </summary>
    public bool CanTest => IsLinked && !IsTesting;
    public bool HasTestResult { get => hasTestResult; private set => Set(ref hasTestResult, value); }

    public void Update(DisplayStatus status, DateTimeOffset now)
    {
        Rename(status.Name);
        // The phase is stored first because ShowSpeedTest (through IsLinked) and ShowStatistics,
        // called below, read it.
        phase = status.Session.Phase;
        // A connected phase hides the progress indicator even when the session reports progress.
        Show(status.Row, status.Session.ShowsProgress && !status.Session.Phase.IsConnected,
            lines.Line(status, false), lines.Line(status, true));
        // Continuing over the network is offered only when the session allows it and the row is
        // idle because its session ended with the cable unplugged.
        OffersContinueOverNetwork = status.Session.OffersContinueOverNetwork
            && status.Row is DisplayRowStatus.Session
            {
                Phase: ComputerSessionPhase.Idle
                {
                    Reason: IdleReason.Ended { Cause: SessionEndCause.CableUnplugged }
                },
            };
        ShowSpeedTest(status.SpeedTest, now);
        HasTestResult = status.SpeedTest is SpeedTestState.Finished or SpeedTestState.Failed;
        var shown = lines.TurnedOff(Id, Name, media);
        // The list is replaced and raised only when its contents differ, so an unchanged list
        // raises nothing on each update.
        if (!shown.SequenceEqual(TurnedOffLines))
        {
            TurnedOffLines = shown;
            Raise(nameof(TurnedOffLines));
        }
        ShowDevice(status.Device);
        HasQuality = status.Quality is not null;
        if (status.Quality is { } quality)
        {
            ShowQuality(quality);
        }
        else
        {
            // Without a quality, any pending choice is dropped, so options are not left disabled
            // by a stale choice when a quality comes back.
            choosing = null;
        }
        ShowStatistics();
        WifiStutters = status.WifiStutters;
        OffersCable = status.OffersCable;
        // Outside a connected phase the brightness is null, which disables the slider but keeps
        // the last value.
        ShowBrightness(status.Session.Phase.IsConnected ? status.Brightness : null);
    }

    public string StatisticsLine
    {
        get => statisticsLine;
        private set
        {
            Set(ref statisticsLine, value);
            Raise(nameof(HasStatistics));
        }
    }

    public bool HasStatistics => statisticsLine.Length > 0;
    public bool WifiStutters { get => wifiStutters; private set => Set(ref wifiStutters, value); }
    public bool OffersCable { get => offersCable; private set => Set(ref offersCable, value); }
    public string CableMessage => Words.Status.CableAvailable(Name);
    public bool CanChangeBrightness
    {
        get => canChangeBrightness;
        private set => Set(ref canChangeBrightness, value);
    }

    public double Brightness
    {
        get => brightness;
        set
        {
            // The value is clamped to 0–100 and rounded: 104.6 becomes 100, and 42.5 becomes 42
            // because Math.Round rounds halves to even.
            var next = Math.Round(Math.Clamp(value, 0d, 100d));

            // A value equal to the current one sends no brightness action.
            if (next == brightness)
            {
                return;
            }

            brightness = next;
            Raise(nameof(Brightness));
            // The 0–100 value is sent as a fraction, so 42 becomes 0.42.
            actions.ChooseBrightness(
                Id,
                PanelBrightness.FromFraction(next / 100d));
        }
    }

    public void ShowStatistics()
    {
        // The line is empty unless the phase is Connected, menu statistics are turned on and a
        // readout exists for this Id. An empty line makes HasStatistics false.
        StatisticsLine = phase is ComputerSessionPhase.Connected connected
            && settings.Read(ComputerSettings.ShowsMenuStatistics)
            && readouts.Current.TryGetValue(Id, out var reading)
                ? lines.Statistics(reading, connected.Details.IsEncrypted)
                : "";
    }

    public void Connect() => actions.Connect(Id);
    public void Disconnect() => actions.Disconnect(Id);
    public void TestConnection() => actions.TestConnection(Id);
    public void StopTest() => actions.CancelSpeedTest(Id);
    public void Forget() => actions.Forget(Id);
    public void TrustAgain() => actions.TrustAgain(Id);
    public void UseCable() => actions.UseCable(Id);

    public void AcceptSuggestion()
    {
        // The suggestion comes from the last ShowSuggestion, and without one this does nothing.
        if (suggested is { } choice)
        {
            actions.ChooseQuality(Id, choice);
        }
    }

    public void Choose(QualityLevel level)
    {
        // First throws for a level that is not in Qualities. Qualities holds every level from
        // QualityLevels.All.
        var option = Qualities.First(candidate => candidate.Level == level);
        // A pick is ignored if it is already selected or disabled, and every option is disabled
        // while another choice is pending.
        if (option.IsSelected || !option.IsEnabled)
        {
            return;
        }

        // Until ShowQuality sees this level requested, all options stay disabled and only this one
        // shows as choosing.
        choosing = level;
        foreach (var other in Qualities)
        {
            other.IsEnabled = false;
            other.IsChoosing = other.Level == level;
        }
        // Picking the recommended option sends Recommended rather than a fixed level.
        actions.ChooseQuality(Id, option.IsRecommended
            ? QualityChoice.Recommended
            : QualityChoice.Level(level));
    }

    private void Show(DisplayRowStatus row, bool progress, string full, string compact)
    {
        Line = full;
        CompactLine = compact;
        IsConnected = row.IsConnected;
        IsTrying = row.IsTrying;
        // A failure is read only from a Session row that is Idle because its start failed. Every
        // other row gives null.
        var failure = (row as DisplayRowStatus.Session)?.Phase is ComputerSessionPhase.Idle
        {
            Reason: IdleReason.StartFailed failed,
        }
            ? (SessionFailure?)failed.Failure
            : null;
        // A changed display identity counts as needing trust, not as a start failure, and it also
        // blocks Connect.
        NeedsTrust = failure is SessionFailure.DisplayIdentityChanged;
        IsStartFailed = failure is not null && !NeedsTrust;
        CanConnect = !row.IsTrying && !row.IsBlocked && !NeedsTrust;
        NeedsAttention = row is DisplayRowStatus.Blocked
            or DisplayRowStatus.Session
            {
                Phase: ComputerSessionPhase.Idle { Reason: IdleReason.Incompatible }
            };
        // Sign-in is offered when the row is blocked because the user is signed out, or when a
        // session ended because access ended.
        OffersSignIn = row is DisplayRowStatus.Blocked { Block: AccessBlock.SignedOut }
            or DisplayRowStatus.Session
            {
                Phase: ComputerSessionPhase.Idle { Reason: IdleReason.Ended { Cause: SessionEndCause.AccessEnded } }
            };
        ShowsProgress = progress;
        // CanTest depends on IsConnected, so it is raised here.
        Raise(nameof(CanTest));
    }

    /// <summary>
    /// A connection still starting its picture, or held for setup, counts as linked, so the speed
    /// test can start before IsConnected is true.
    /// </summary>
    private bool IsLinked => IsConnected
        || phase is ComputerSessionPhase.Connecting { Step: ConnectingStep.StartingPicture or ConnectingStep.HeldForSetup };

    private void ShowSpeedTest(SpeedTestState state, DateTimeOffset now)
    {
        // The not-connected hint appears only when the link is down and the test is neither
        // running nor untested. For example, a Finished result after disconnecting shows the hint.
        var note = IsLinked || state is SpeedTestState.Running or SpeedTestState.NotTested
            ? null
            : Words.Shell.SpeedTestNotConnected(Name);
        // The with expression replaces any Hint that TestResult set.
        SpeedTest.Show(lines.TestResult(state, Name, now) with { Hint = note });
        SpeedTest.CanStart = CanTest;
        Raise(nameof(IsTesting), nameof(CanTest));
    }

    private void ShowDevice(DisplayDevice shown)
    {
        if (shown == device)
        {
            return;
        }

        device = shown;
        Raise(nameof(ShowsThunderboltPreference), nameof(NetworkTitle),
            nameof(NetworkCaption), nameof(Glyph));
    }

    private void ShowBrightness(PanelBrightness? shown)
    {
        CanChangeBrightness = shown is not null;
        // The fraction is scaled and rounded, so 0.374 gives 37. Null keeps the current value.
        var next = shown is { } value
            ? Math.Round(value.Fraction * 100d)
            : brightness;

        if (next == brightness)
        {
            return;
        }

        // This writes the field rather than the property, so a value that came from the status is
        // not sent back as a ChooseBrightness action.
        brightness = next;
        Raise(nameof(Brightness));
    }

    private void Rename(string name)
    {
        if (Name == name)
        {
            return;
        }

        Name = name;
        Raise(nameof(Name));
    }

    private void ShowQuality(ResolvedQuality quality)
    {
        // A pending choice ends once the requested level matches it.
        if (choosing == quality.Requested)
        {
            choosing = null;
        }

        foreach (var option in Qualities)
        {
            var availability = quality.Availability(option.Level);
            option.Description = lines.OptionDescription(option.Level, availability,
                quality.Note(option.Level), Name);
            option.IsUnavailable = !availability.IsAvailable;
            // An option is enabled only when it is available and no choice is pending.
            option.IsEnabled = availability.IsAvailable && choosing is null;
            option.IsChoosing = option.Level == choosing;
            option.IsRecommended = option.Level == quality.Recommended;
            option.IsSelected = option.Level == quality.Requested;
            // IsLimited is cleared on every option, and the block below sets it again only on the
            // selected option.
            option.IsLimited = false;
        }

        // When the output is limited to compressed and an effective level is known, the selected
        // option's description changes to explain the limit, unless that option is unavailable.
        if (quality is { Adjustment: QualityAdjustment.LimitedToCompressed }
            && quality.Effective is { } effective
            && Qualities.First(option => option.IsSelected) is { } current
            && !current.IsUnavailable)
        {
            current.Description = Words.Quality.LimitedByEncoder(effective);
            current.IsLimited = true;
        }

        ShowSuggestion(quality);
    }

    private void ShowSuggestion(ResolvedQuality quality)
    {
        var text = Words.Quality;
        (SuggestionMessage, SuggestionAction, suggested) = quality.Suggestion switch
        {
            QualitySuggestion.SwitchDown down => (
                text.ConnectionGotSlower,
                text.SwitchTo(down.Level),
                QualityChoice.Level(down.Level)),
            QualitySuggestion.UseRecommended better when better.Level != quality.Requested => (
                better.Level > quality.Requested
                    ? text.CanHandle(better.Level)
                    : text.Recommended(better.Level),
                text.UseRecommended,
                QualityChoice.Recommended),
            _ => ("", "", (QualityChoice?)null),
        };
        // SlowdownLevel is set only for a SwitchDown suggestion and is null otherwise.
        SlowdownLevel = (quality.Suggestion as QualitySuggestion.SwitchDown)?.Level;
        Raise(nameof(SuggestionMessage), nameof(SuggestionAction),
            "HasSuggestion", nameof(SlowdownLevel));
    }

    readonly StatusLines lines;
    readonly ISettingsStore settings;
    readonly DisplayActions actions;
    readonly DisplayMedia media;
    readonly StreamReadouts readouts;

    string line = "";
    bool isConnected, isTrying, needsTrust, needsAttention, offersSignIn;
    bool offersContinueOverNetwork, showsProgress, hasQuality, hasTestResult;
    DisplayDevice device;
    bool canChangeBrightness, isStartFailed;
    bool wifiStutters, offersCable;
    double brightness;
    string compactLine = "", statisticsLine = "";
    /// <summary>
    /// canConnect starts true, matching the not-started row the constructor shows.
    /// </summary>
    bool canConnect = true;
    QualityChoice? suggested;
    /// <summary>
    /// The level picked in Choose that the status has not yet confirmed as requested.
    /// </summary>
    QualityLevel? choosing;
    ComputerSessionPhase phase = new ComputerSessionPhase.Idle(new IdleReason.NotStarted());

    public string SuggestionMessage { get; private set; } = "";
    public string SuggestionAction { get; private set; } = "";
    public IReadOnlyList<string> TurnedOffLines { get; private set; } = [];
}
