using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>Turns already-decided app state into the words the shell shows.</summary>
///
/// <remarks>What leaves this type is finished language; the shell never
/// decides a sentence itself.</remarks>
public sealed class StatusLines(Words words)
{
    /// <summary>The tray's one line about <paramref name="display"/>.</summary>
    ///
    /// <remarks>A speed test in progress takes the line. A display that
    /// was not found and reports IPv6 turned off says that instead of the
    /// plain not-found line.</remarks>
    public string Line(DisplayStatus display, bool isCompact) =>
        display is { SpeedTest.IsRunning: true }
            ? words.Shell.SpeedTestRunning
            : display is
              {
                  // Only a not-found idle session row is replaced. Any other phase keeps its own
                  // line even when IPv6Off is set.
                  Row: DisplayRowStatus.Session { Phase: ComputerSessionPhase.Idle { Reason: IdleReason.NotFound } },
                  IPv6Off: { } off
              }
                ? IPv6OffLine(off, display.Name, isCompact)
                : Line(display.Row, display.Name, isCompact);

    /// <summary>The line for one display row — used by the shell for
    /// every display, not just the selected one.</summary>
    public string Line(DisplayRowStatus row, string name, bool isCompact) => row switch
    {
        DisplayRowStatus.Blocked blocked        => Blocked(blocked.Block),
        DisplayRowStatus.Session session        => Phase(session.Phase, name, isCompact),
        _                                       => throw new ArgumentOutOfRangeException(nameof(row))
    };

    /// <summary>What a link is called in its own right.</summary>
    public string LinkName(LinkKind link) => link switch
    {
        LinkKind.Thunderbolt => words.Shell.Thunderbolt,
        LinkKind.Ethernet    => words.Shell.Ethernet,
        LinkKind.Wifi        => words.Shell.Wifi,
        LinkKind.UsbNetwork       => words.Shell.Usb,
        LinkKind.DeviceCable     => words.Shell.Cable,
        _                    => words.Shell.UnknownLink
    };

    /// <summary>What a quality option is, as the settings list says it.</summary>
    ///
    /// <remarks>A level that cannot run here says why rather than
    /// describing itself; a level measured slower says so.</remarks>
    public string OptionDescription(
        QualityLevel level, QualityAvailability availability, QualityNote? note, string displayName) =>
        availability.Restriction switch
        {
            QualityRestriction.LinkTooSlowForLossless     => words.Quality.LinkTooSlow(level),
            QualityRestriction.RawFailedInSession => words.Quality.FailedInSession(level),
            QualityRestriction.RawFailedWithDisplay => words.Quality.FailedWithDisplay(level, displayName),
            QualityRestriction.DisplayCannotDecode    => words.Quality.NoNetworkMode(displayName),
            _ when note == QualityNote.LinkMeasuredSlower => words.Quality.MeasuredSlower(level),
            _ => words.Quality.Description(level)
        };

    /// <summary>The speed-test window's card.</summary>
    ///
    /// <remarks>The window owns the clock and passes
    /// <paramref name="now"/> rather than it being read here.</remarks>
    public ResultCard TestResult(SpeedTestState state, string displayName, DateTimeOffset now) => state switch
    {
        SpeedTestState.Finished finished => new ResultCard(
            Verdict(finished.Result),
            History(finished.Result, now), null, IsWarning: false, IsRunning: false, Progress: 0),
        SpeedTestState.Running running => new ResultCard(
            words.Shell.SpeedTestRunning, "", null, IsWarning: false, IsRunning: true, running.Fraction),
        SpeedTestState.Failed { Failure: SpeedTestFailure.Interrupted } => new ResultCard(
            words.Shell.TestInterrupted, words.Onboarding.InterruptedMessage, null,
            IsWarning: true, IsRunning: false, Progress: 0),
        SpeedTestState.Failed { Failure: SpeedTestFailure.Cancelled } => new ResultCard(
            words.Shell.TestStopped, "", null, IsWarning: false, IsRunning: false, Progress: 0),
        SpeedTestState.Failed => new ResultCard(
            words.Shell.TestFailed, words.Onboarding.Awake(displayName), null,
            IsWarning: true, IsRunning: false, Progress: 0),
        _ => new ResultCard(
            words.Shell.NotTested, words.Onboarding.NotTestedMessage(displayName), null,
            IsWarning: false, IsRunning: false, Progress: 0)
    };

    /// <summary>The statistics readout's row of figures.</summary>
    ///
    /// <remarks>Bandwidth is left out when the drops figure is shown:
    /// one answer to "is it keeping up" is enough, and the Mbit/s number
    /// is the one that can read as healthy while frames go.</remarks>
    public string Statistics(StreamReadout readout, bool isEncrypted)
    {
        var statistics = words.Statistics;
        // Encoding and frame rate are always present, so the list is never empty and always starts
        // with those two.
        var parts = new List<string>
        {
            statistics.Encoding(readout.Codec, readout.HasTileLayer),
            statistics.FrameRate(readout.FrameRate)
        };
        // A reported drop count is shown even when it is zero, and then it suppresses bandwidth
        // below; null means no figure was reported.
        if (readout.DroppedPerSecond is { } dropped)
            parts.Add(statistics.Dropped(dropped));
        // A latency that rounds to zero milliseconds adds nothing rather than showing "0".
        if (WholeMilliseconds(readout.Latency) is { } latency)
            parts.Add(latency);
        // Bandwidth appears only when no drop figure exists, so the order is drops or latency
        // first, then bandwidth, then encryption last.
        if (readout is { DroppedPerSecond: null, BitRate: { } rate })
            parts.Add(statistics.Megabits(rate.Megabits));
        if (isEncrypted)
            parts.Add(statistics.Encryption);

        // Aggregate without a seed throws on an empty sequence, which the two leading entries rule
        // out. Pairs fold left: four parts become Pair(Pair(Pair(a, b), c), d).
        return parts.Aggregate(words.Catalog.Pair);
    }

    /// <summary>A latency as a whole number, or nothing the eye could
    /// resolve.</summary>
    public string? WholeMilliseconds(TimeSpan? span)
    {
        if (span is not { } latency) return null;

        // Midpoints round away from zero: 0.5 ms becomes 1 and is shown, 0.49 ms becomes 0 and is
        // dropped, 2.5 ms becomes 3 rather than 2. Negative spans also end below 1 and give null.
        var milliseconds = Math.Round(latency.TotalMilliseconds, MidpointRounding.AwayFromZero);
        // The cast follows rounding, so it truncates nothing.
        return milliseconds >= 1 ? words.Catalog.Milliseconds((long) milliseconds) : null;
    }

    /// <summary>Why this PC cannot start a connection right now.</summary>
    public string Blocked(AccessBlock block) => block switch
    {
        AccessBlock.TrialEnded           => words.Status.TrialEnded,
        AccessBlock.VerificationRequired  => words.Status.LicenceCheck,
        AccessBlock.PictureTimeUsedUp => words.Status.FreeHourEnded,
        _                                  => words.Status.SignInToConnect
    };

    /// <summary>Which of this display's media is turned off on itself.</summary>
    /// <remarks>
    /// The finished list of what <paramref name="display"/> has switched
    /// off, so a menu is a <c>foreach</c> and not a question it has to
    /// ask.
    /// </remarks>
    public IReadOnlyList<string> TurnedOff(
        InstallationId display, string name, DisplayMedia media) =>
        new (bool, string)[]
        {
            (media.Sounds.Any(sound => sound.Display == display && sound.IsTurnedOffOnDisplay),
                words.Shell.Sound),
            (media.Cameras.Any(camera => camera.Display == display && camera.IsTurnedOffOnDisplay),
                words.Shell.Camera)
        }
        .Where(feature => feature.Item1)
        .Select(feature => words.Catalog.Pair(feature.Item2, words.Status.TurnedOffOn(name)))
        .ToList();

    /// <summary>What that display's camera line is telling the eye.</summary>
    public string Camera(CameraFact fact, string name) => fact switch
    {
        CameraFact.AwaitsAnswer                                 => words.Onboarding.AllowCameraOn(name),
        CameraFact.Ready or CameraFact.InUse                    => words.Onboarding.CameraReady(name),
        CameraFact.NotConnected                                 => words.Onboarding.CameraWhenConnected(name),
        CameraFact.Unavailable { Cause: CameraUnavailableCause.NotAllowed }      => words.Onboarding.CameraDenied(name),
        CameraFact.Unavailable { Cause: CameraUnavailableCause.Suspended }  => words.Onboarding.CameraSuspended(name),
        CameraFact.Unavailable { Cause: CameraUnavailableCause.NoCamera }        => words.Onboarding.NoCamera(name),
        CameraFact.Unavailable { Cause: CameraUnavailableCause.Unsupported } => words.Onboarding.CameraUnsupported(name),
        CameraFact.Unavailable { Cause: CameraUnavailableCause.DisplayNeedsUpdate } => words.Onboarding.CameraNeedsUpdate(name),
        CameraFact.Unavailable                                               => words.Onboarding.CameraFailed(name),
        _                                                       => words.Onboarding.CameraSettingUp
    };

    /// <summary>The account section's one line about licensing.</summary>
    public string AccountLine(EntitlementSnapshot? snapshot, AccessBlock? block, DateTimeOffset now) =>
        block switch
        {
            AccessBlock.VerificationRequired => words.Status.LicenceCheck,
            _ when snapshot is null           => words.Account.NotSignedIn,
            AccessBlock.TrialEnded          => words.Status.TrialEnded,
            _ => snapshot.State switch
            {
                EntitlementState.Expired => words.Status.TrialEnded,
                EntitlementState.Licensed     => words.Account.Licensed,
                _                             => Trial(snapshot, now) is { } trial
                    ? words.Account.TrialDaysLeft(trial.DaysLeft)
                    : words.Account.Trial
            }
        };

    /// <summary>
    /// A trial with no end date, or any non-trial state, gives null. AccountLine then falls back to
    /// the undated trial wording.
    /// </summary>
    public static TrialStatus? Trial(EntitlementSnapshot? snapshot, DateTimeOffset now) =>
        snapshot is { State: EntitlementState.Trial, TrialEndsAt: { } ends }
            ? TrialStatus.Until(ends, now)
            : null;

    /// <summary>The verdict of a finished test, as the window says
    /// it.</summary>
    public string Verdict(SpeedTestResult result) => result.Verdict switch
    {
        SpeedTestVerdict.Excellent => words.Shell.Excellent,
        SpeedTestVerdict.Good      => words.Shell.Good,
        _                          => words.Shell.Slow
    };

    /// <summary>How the link behaved under load, in the window's own
    /// terms.</summary>
    public string Measured(LinkMeasurement measurement)
    {
        // The sustained rate is preferred; the burst rate is used only when no sustained figure
        // exists.
        var speed = measurement.SustainedRate ?? measurement.BurstRate;
        // The link and speed pair first, then the median delay is paired onto that.
        return words.Catalog.Pair(
            words.Catalog.Pair(LinkName(measurement.Link), words.Onboarding.Speed(speed)),
            words.Onboarding.Delay(measurement.Delay.Median));
    }

    /// <summary>
    /// The result card of a finished test: how long ago, counted in
    /// calendar days from <paramref name="now"/>, how the link behaved,
    /// and which quality the test recommends.
    /// </summary>
    private string History(SpeedTestResult result, DateTimeOffset now)
    {
        // This counts calendar days in the machine's local time, not elapsed 24-hour spans. A test
        // at 23:50 read at 00:10 the next day is 1 day, "yesterday", though only twenty minutes
        // have passed.
        var days = (now.LocalDateTime.Date - result.Measurement.MeasuredAt.LocalDateTime.Date).Days;
        // A negative count, from a measurement stamped after now, reads as today.
        var when = days switch
        {
            <= 0 => words.Shell.TestedToday,
            1    => words.Shell.TestedYesterday,
            _    => words.Shell.TestedDaysAgo(days)
        };
        // The recommended quality always comes last, after the age and the measured figures.
        return words.Catalog.Pair(
            words.Catalog.Pair(when, Measured(result.Measurement)),
            words.Shell.SpeedTestRecommended(words.Quality.Name(result.Recommendation)));
    }

    /// <summary>One phase as the running-state line says it; the tray's
    /// compact card shortens only what genuinely changes (Asleep,
    /// "is not answering") and speaks the long version otherwise.</summary>
    private string Phase(ComputerSessionPhase phase, string name, bool isCompact) => phase switch
    {
        ComputerSessionPhase.Idle idle               => Idle(idle.Reason, name, isCompact),
        ComputerSessionPhase.Searching               => words.Status.LookingFor(name),
        ComputerSessionPhase.Connecting { Step: ConnectingStep.HeldForSetup }
                                                     => words.Status.HeldForSetup,
        ComputerSessionPhase.Connecting              => words.Status.Connecting,
        ComputerSessionPhase.Connected connected     => Connected(connected.Details, name, isCompact),
        ComputerSessionPhase.Reconnecting            => words.Status.Reconnecting,
        ComputerSessionPhase.NotAnswering            => isCompact
            ? words.Status.NotAnsweringShort
            : words.Status.NotAnswering(name),
        _                                            => words.Status.ReconnectsOnWake
    };

    /// <summary>What the display's own report says about IPv6 being
    /// turned off, in the form the line uses.</summary>
    ///
    /// <remarks>The full form also says how to fix it.</remarks>
    private string IPv6OffLine(IPv6Off off, string name, bool isCompact) => off switch
    {
        IPv6Off.OnAdapter named => isCompact
            ? words.Status.IPv6OffOnAdapter(named.Adapter)
            : words.Status.IPv6OffOnAdapterFix(named.Adapter),
        _ => isCompact
            ? words.Status.IPv6OffOnDisplay(name)
            : words.Status.IPv6OffOnDisplayFix(name)
    };

    /// <summary>
    /// The ThisComputer arm must stay above the general Incompatible arm, which would otherwise
    /// take both. NotFound here is the plain line; the IPv6 variant is chosen earlier in Line.
    /// </summary>
    private string Idle(IdleReason reason, string name, bool isCompact) => reason switch
    {
        IdleReason.Ended ended                                   => Ended(ended.Cause, name, isCompact),
        IdleReason.NotFound                                      => words.Status.NotFound(name),
        IdleReason.StartFailed startFailed                       => Failed(startFailed.Failure, name),
        IdleReason.Incompatible { Requirement: UpdateRequirement.ThisComputer }
                                                                  => words.Status.ThisPcNeedsUpdate,
        IdleReason.Incompatible                                  => words.Status.DisplayNeedsUpdate(name),
        _                                                        => words.Status.NotConnected
    };

    /// <summary>
    /// Running in the background outranks waiting for the camera, and both outrank the link and
    /// quality line.
    /// </summary>
    private string Connected(ConnectedDetails? details, string name, bool isCompact)
    {
        if (details is { IsInBackground: true }) return words.Status.InBackground(name);
        if (details is { AwaitsCameraAnswer: true }) return words.Status.WaitingForCamera(name);
        // Precondition: details is non-null here, because the two property patterns above let null
        // fall through. The compact card uses the bare quality name, and the full line uses the
        // named form.
        return words.Catalog.Pair(
            LinkName(details!.Link),
            isCompact ? words.Quality.Name(details.Quality) : words.Quality.Named(details.Quality));
    }

    /// <summary>
    /// Only Asleep has a compact form. Causes not listed read as a plain disconnect.
    /// </summary>
    private string Ended(SessionEndCause cause, string name, bool isCompact) => cause switch
    {
        SessionEndCause.CableUnplugged     => words.Status.CableUnplugged,
        SessionEndCause.ConnectionLost         => words.Status.ConnectionLost,
        SessionEndCause.DisplayQuit        => words.Status.QuitOn(name),
        SessionEndCause.DisplayAsleep           => isCompact
            ? words.Status.Asleep
            : words.Status.WentToSleep(name),
        SessionEndCause.CaptureFailed      => words.Status.ScreenStopped,
        SessionEndCause.EncoderFailed      => words.Status.PictureStopped,
        SessionEndCause.AccessEnded     => words.Status.AccountStopped,
        SessionEndCause.PictureTimeUsedUp => words.Status.FreeHourEnded,
        SessionEndCause.LinkNoLongerAllowed        => words.Status.ConnectionTurnedOff,
        _                                  => words.Status.Disconnected
    };

    /// <summary>
    /// Failures not listed read as a generic could-not-start line, with no name.
    /// </summary>
    private string Failed(SessionFailure failure, string name) => failure switch
    {
        SessionFailure.VirtualDisplayCreationFailed     => words.Status.RestartPc,
        SessionFailure.DisplayIdentityChanged      => words.Status.CannotVerify(name),
        SessionFailure.EncryptionFailed    => words.Status.EncryptionFailed(name),
        SessionFailure.SecureStorageUnavailable
            => words.Status.SecureStorageUnreadable,
        _                                  => words.Status.CouldNotStart
    };
}
