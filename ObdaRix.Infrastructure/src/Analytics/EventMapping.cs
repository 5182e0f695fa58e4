/*
 * Converts each typed analytics event into a RelayedEvent, which pairs an event name with a
 * dictionary of named parameter values. Map picks the arm that matches the event's runtime type
 * and passes the name and (name, value) pairs to Event. Enums are turned into text by Token, which
 * respells a few values and hands the rest to EnumToken.Of. Tile modes go through TileModeToken,
 * and plain screen appearances go through Screen and then ScreenView. Event drops any pair whose
 * value is null, so an optional value such as a missing sustained rate or latency is simply left
 * out. A type that has no arm throws ArgumentOutOfRangeException.
 */
using System.Globalization;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Analytics;

/// <summary>
/// The one place that turns a typed event into the relay's attribute set. The
/// relay lists names and fixes its parameter types, so a value that escaped this table would
/// be a value with no definition on the other side.
/// </summary>
internal static class EventMapping
{
    /// <summary>Maps an event, exhaustively.</summary>
    public static RelayedEvent Map(AnalyticsEvent analyticsEvent) => analyticsEvent switch
    {
        AnalyticsEvent.ScreenAppeared { Screen: var screen } => Screen(screen),

        AnalyticsEvent.TransfersAppeared transfers => Event("screen_view",
            ("screen_name", "transfers"),
            ("screen_class", "transfers"),
            ("trigger", Token(transfers.Trigger))),

        AnalyticsEvent.OnboardingStepAppeared step => Event("screen_view",
            ("screen_name", $"onboarding.{Token(step.Step)}"),
            ("screen_class", "onboarding"),
            ("flow", Token(step.Flow))),
        AnalyticsEvent.OnboardingStepCompleted completed => Event("onboarding_step_completed",
            ("step", Token(completed.Step)),
            ("flow", Token(completed.Flow))),
        AnalyticsEvent.OnboardingCameraChosen camera => Event("onboarding_camera_chosen",
            ("choice", camera.IsOn ? "on" : "notNow")),
        AnalyticsEvent.OnboardingDisplayLater later => Event("onboarding_display_later",
            ("step", Token(later.From)),
            ("outcome", later.SawDisplay ? "found" : "searching")),
        AnalyticsEvent.OnboardingProStepFinished pro => Event("onboarding_pro_step_finished",
            ("accessibility", pro.AccessibilityGranted switch
            {
                null => "notNeeded",
                true => "granted",
                false => "notGranted"
            }),
            ("files", pro.FilesOn switch { null => "absent", true => "on", false => "off" })),
        AnalyticsEvent.OnboardingFinished finished => Event("onboarding_finished",
            ("role", "computer"), ("opens_at_login", finished.OpensAtLogin)),

        AnalyticsEvent.DisplayAdded => Event("display_added"),
        AnalyticsEvent.DisplayFound found => Event("display_search_finished",
            ("outcome", "found"), ("link", Token(found.Link)), ("wait", Token(found.After))),
        AnalyticsEvent.ComputerSessionStarted started => Event("computer_session_started",
            ("link", Token(started.Link)), ("quality", Token(started.Quality)),
            ("time_to_picture", Token(started.TimeToPicture)),
            ("connected_displays", Token(started.ConnectedDisplays)),
            ("encrypted", started.Encrypted), ("codec", Token(started.Encoding))),
        AnalyticsEvent.ComputerSessionActive active => Event("computer_session_active",
            ("link", Token(active.Link)), ("quality", Token(active.Quality)),
            ("length", Token(active.Length)), ("encrypted", active.Encrypted)),
        AnalyticsEvent.ConsoleScreenShown shown => Event("console_screen_shown",
            ("length", Token(shown.Length))),
        AnalyticsEvent.ConsoleScreenFailed failed => Event("console_screen_failed",
            ("cause", Token(failed.Cause))),
        AnalyticsEvent.ComputerSessionStartFailed broken => Event("computer_session_start_failed",
            ("failure", Token(broken.Failure)), ("link", Token(broken.Link))),
        AnalyticsEvent.ComputerSessionEnded ended => Event("computer_session_ended",
            ("link", Token(ended.Link)), ("quality", Token(ended.Quality)),
            ("length", Token(ended.Length)), ("end_cause", Token(ended.EndCause)),
            ("frames_replaced", Token(ended.FramesReplaced)),
            ("encrypted", ended.Encrypted), ("codec", Token(ended.Encoding))),
        AnalyticsEvent.DisplayIncompatible incompatible => Event("incompatible_peer",
            ("mac_to_update", Token(incompatible.Requirement))),
        AnalyticsEvent.DisplayNotFound => Event("display_search_finished", ("outcome", "notFound")),
        AnalyticsEvent.DisplayForgotten => Event("display_forgotten"),
        AnalyticsEvent.QualityChanged quality => Event("quality_changed",
            ("from_level", Token(quality.From)), ("to_level", Token(quality.To)),
            ("cause", Token(quality.Cause))),

        AnalyticsEvent.SpeedTestFinished speed => Event("speed_test_finished",
            ("link", Token(speed.Link)), ("verdict", Token(speed.Verdict)),
            ("recommendation", Token(speed.Recommendation)),
            ("sustained_rate", speed.SustainedRate is { } sustained ? Token(sustained) : null),
            ("burst_rate", Token(speed.BurstRate)),
            ("median_delay", Token(speed.MedianDelay)),
            ("periodic_stalls", speed.HasPeriodicStalls)),
        AnalyticsEvent.SpeedTestFailed speedFailed => Event("speed_test_failed",
            ("failure", Token(speedFailed.Failure))),

        AnalyticsEvent.SmoothnessCheckStarted started => Event("smoothness_check_started",
            ("link", Token(started.Link)), ("quality", Token(started.Quality)),
            ("codec", Token(started.Codec))),
        AnalyticsEvent.SmoothnessCheckFinished finished => Event("smoothness_check_finished",
            ("link", Token(finished.Link)), ("quality", Token(finished.Quality)),
            ("codec", Token(finished.Codec)), ("verdict", Token(finished.Verdict)),
            ("frame_rate", Token(finished.FrameRate)),
            ("frames_dropped", Token(finished.FramesDropped)),
            ("latency", finished.Latency is { } latency ? Token(latency) : null),
            ("measured_on_display", finished.MeasuredOnDisplay)),
        AnalyticsEvent.SmoothnessCheckStopped stopped => Event("smoothness_check_stopped",
            ("reason", Token(stopped.Reason)), ("after", Token(stopped.After))),
        AnalyticsEvent.SmoothnessShareOffered => Event("smoothness_share_offered"),
        AnalyticsEvent.SmoothnessShareDeclined => Event("smoothness_share_declined"),
        AnalyticsEvent.SmoothnessShareSent sent => Event("smoothness_share_sent",
            ("source", Token(sent.Source))),
        AnalyticsEvent.SmoothnessShareFailed shareFailed => Event("smoothness_share_failed",
            ("source", Token(shareFailed.Source)), ("reason", Token(shareFailed.Reason))),

        AnalyticsEvent.SoundStarted started => Event("sound_started",
            ("link", Token(started.Link)), ("output", Token(started.Output))),
        AnalyticsEvent.SoundUnavailable unavailable => Event("sound_unavailable",
            ("reason", Token(unavailable.Reason))),
        AnalyticsEvent.CameraStarted started => Event("camera_started",
            ("link", Token(started.Link))),
        AnalyticsEvent.CameraUnavailable unavailable => Event("camera_unavailable",
            ("reason", Token(unavailable.Cause))),

        AnalyticsEvent.SignInFailed failed => Event("sign_in_failed",
            ("method", Token(failed.Method)), ("reason", Token(failed.Failure))),
        AnalyticsEvent.SignedIn signedIn => Event(
            signedIn.IsNewAccount ? "sign_up" : "login",
            ("method", Token(signedIn.Method))),
        AnalyticsEvent.PictureTimeUsedUp => Event("picture_time_used_up"),
        AnalyticsEvent.TrustReset reset => Event("trust_reset", ("scope", Token(reset.Scope))),
        AnalyticsEvent.AttentionRaised attention => Event("attention_raised",
            ("attention", Token(attention.Kind))),

        AnalyticsEvent.CableOfferAccepted => Event("cable_offer_accepted"),
        AnalyticsEvent.IPv4FallbackUsed fallback => Event("ipv4_fallback_used",
            ("link", Token(fallback.Link)), ("reason", Token(fallback.Reason))),
        AnalyticsEvent.DisplayNotAnswering notAnswering => Event("display_not_answering",
            ("link", Token(notAnswering.Link)), ("reply", Token(notAnswering.Reply))),

        AnalyticsEvent.SignedOut => Event("signed_out"),
        AnalyticsEvent.SignedOutByDeviceLimit limited => Event("device_limit_sign_out",
            ("limit", limited.Limit.ToString(CultureInfo.InvariantCulture))),

        AnalyticsEvent.LicenceConfirmed => Event("licence_confirmed"),

        AnalyticsEvent.PaywallShown => Event("paywall_shown"),
        AnalyticsEvent.PaywallChosen chosen => Event("paywall_choice",
            ("choice", Token(chosen.Choice))),
        AnalyticsEvent.CheckoutOpened opened => Event("checkout_opened",
            ("entry_point", Token(opened.EntryPoint))),

        AnalyticsEvent.ProUpgradeOpened opened => Event("pro_upgrade_opened",
            ("entry_point", Token(opened.EntryPoint))),
        AnalyticsEvent.ProIntroductionShown shown => Event("pro_introduction_shown",
            ("pro_state", Token(shown.State))),
        AnalyticsEvent.ProMenuUsed used => Event("pro_menu_used",
            ("item", Token(used.Item)), ("source", Token(used.Source))),
        AnalyticsEvent.WindowMovedByShortcut moved => Event("window_shortcut_used",
            ("direction", Token(moved.Direction)), ("outcome", Token(moved.Outcome))),
        AnalyticsEvent.WindowSnapped snapped => Event("window_snapped",
            ("position", Token(snapped.Position)), ("outcome", Token(snapped.Outcome))),
        AnalyticsEvent.WindowShortcutSwitched switched => Event("setting_changed",
            ("setting", WindowFeatures.IsOnKey(switched.Row).Name),
            ("value", switched.IsOn)),
        AnalyticsEvent.WindowShortcutModifiersChanged changed => Event("setting_changed",
            ("setting", WindowFeatures.ModifiersKey(changed.Row).Name),
            ("value", CaptureShortcut.ModifierTokens(changed.Modifiers))),
        AnalyticsEvent.WorkspaceSaved saved => Event("workspace_saved",
            ("windows", Token(saved.Windows)), ("replaced", saved.Replaced)),
        AnalyticsEvent.WorkspaceOpened opened => Event("workspace_opened",
            ("outcome", Token(opened.Outcome)), ("windows", Token(opened.Windows))),
        AnalyticsEvent.SleepsAndWakesDisplaysSwitched switched => Event("setting_changed",
            ("setting", SmartPower.SleepsAndWakesDisplays.Name), ("value", switched.IsOn)),
        AnalyticsEvent.SignInScreenSwitched switched => Event("setting_changed",
            ("setting", ComputerSettings.ShowsSignInScreen.Name), ("value", switched.IsOn)),
        AnalyticsEvent.KeyboardMouseSwitched switched => Event("setting_changed",
            ("setting", "displays.keyboardMouse"), ("value", switched.IsOn)),
        AnalyticsEvent.DisplaySleepRequested sleep => Event("display_sleep_requested",
            ("cause", Token(sleep.Cause))),
        AnalyticsEvent.DisplayWakeFinished wake => Event("display_wake_finished",
            ("outcome", Token(wake.Outcome))),

        AnalyticsEvent.PictureInPictureRequested pip => Event("picture_in_picture_requested",
            ("on", pip.On)),
        AnalyticsEvent.DesktopControlStarted started => Event("desktop_control_started",
            ("outcome", Token(started.Outcome))),
        AnalyticsEvent.DesktopControlEnded ended => Event("desktop_control_ended",
            ("reason", Token(ended.Reason))),
        AnalyticsEvent.DesktopControlGesture gesture => Event("desktop_control_gesture",
            ("action", Token(gesture.Action))),
        AnalyticsEvent.CaptureTaken taken => Event("capture_taken",
            ("mode", Token(taken.Mode)), ("on_display", taken.OnDisplay)),
        AnalyticsEvent.TimedCaptureTaken taken => Event("timed_capture_taken",
            ("seconds", taken.Seconds)),
        AnalyticsEvent.AnnotationUsed used => Event("annotation_used",
            ("tool", Token(used.Tool))),
        AnalyticsEvent.CaptureActionUsed used => Event("capture_action_used",
            ("action", Token(used.Action))),
        AnalyticsEvent.TextRecognized recognized => Event("text_recognized",
            ("outcome", recognized.Found ? "found" : "notFound")),
        AnalyticsEvent.RecordingFinished finished => Event("recording_finished",
            ("format", Token(finished.Format)), ("length", Token(finished.Length)),
            ("audio", Token(finished.Audio)), ("source", Token(finished.Source)),
            ("paused", finished.Paused)),
        AnalyticsEvent.ScreenshotSwitched switched => Event("setting_changed",
            ("setting", switched.Switch == ScreenshotSwitch.Enabled
                ? ScreenshotSettings.Enabled.Name : ScreenshotSettings.ShowsPointer.Name),
            ("value", switched.IsOn)),
        AnalyticsEvent.AfterCaptureChanged changed => Event("setting_changed",
            ("setting", ScreenshotSettings.AfterCaptureKey.Name),
            ("value", ScreenshotSettings.Token(changed.Choice))),
        AnalyticsEvent.CaptureShortcutChanged changed => Event("setting_changed",
            ("setting", "screenshots.shortcut"), ("value", changed.HasKeys)),

        AnalyticsEvent.UpdateRequested => Event("update_install_requested"),
        AnalyticsEvent.ReviewPromptAnswered answered => Event("review_prompt_answered",
            ("choice", answered.Liked ? "liked" : "disliked")),
        AnalyticsEvent.ReviewLinkOpened => Event("review_link_opened"),
        AnalyticsEvent.FeedbackMailOpened => Event("feedback_mail_opened"),
        AnalyticsEvent.DisplayBrightnessAdjusted => Event("display_brightness_adjusted",
            ("source", "slider")),

        AnalyticsEvent.Bc7Planned planned => Event("bc7_planned",
            ("outcome", TileModeToken(planned.Mode)),
            ("reason", Token(planned.Reason)),
            ("quality", Token(planned.Level)),
            ("display_class", Token(planned.DisplayClass))),
        AnalyticsEvent.Bc7EncodeFailed => Event("bc7_failed", ("reason", "encode")),
        AnalyticsEvent.Bc7SessionSummary summary => Event("bc7_session_summary",
            ("overlay_share", Token(summary.OverlayTime)),
            ("settles", Token(summary.Settles)),
            ("sustained_rate", Token(summary.TileRate)),
            ("skipped_share", Token(summary.SkippedVideo)),
            ("failures", Token(summary.Failures))),
        AnalyticsEvent.EncoderChanged changed => Event("setting_changed",
            ("setting", "advanced.encoder"), ("value", Token(changed.Encoder))),
        AnalyticsEvent.LogVerbosityChanged changed => Event("setting_changed",
            ("setting", "advanced.logVerbosity"), ("value", Token(changed.Verbosity))),
        AnalyticsEvent.FrameRateCapChanged changed => Event("setting_changed",
            ("setting", "advanced.frameRateCap"),
            ("value", ((int)changed.Cap).ToString(CultureInfo.InvariantCulture))),
        AnalyticsEvent.BitRateLimitChanged changed => Event("setting_changed",
            ("setting", "advanced.bitRateLimit"),
            ("value", changed.IsAutomatic ? "automatic" : "fixed")),
        AnalyticsEvent.LowLatencyChanged changed => Event("setting_changed",
            ("setting", "advanced.lowLatencyMode"), ("value", changed.IsOn)),
        AnalyticsEvent.KeepsMotionSmoothChanged changed => Event("setting_changed",
            ("setting", "advanced.keepsMotionSmooth"), ("value", changed.IsOn)),
        AnalyticsEvent.SettingsReset reset => Event("setting_changed",
            ("setting", "reset"), ("value", Token(reset.Scope))),

        AnalyticsEvent.FilesSwitched switched => Event("setting_changed",
            ("setting", ComputerFiles.ShowsDisplayFiles.Name), ("value", switched.IsOn)),
        AnalyticsEvent.FilesAccessAsked asked => Event("files_access_asked",
            ("trigger", Token(asked.Trigger))),
        AnalyticsEvent.FilesTransferSummary summary => Event("files_transfer_summary",
            ("downloads", Token(summary.Downloads)),
            ("uploads", Token(summary.Uploads)),
            ("failures", Token(summary.Failures)),
            ("link", Token(summary.Link)),
            ("yielded_share", Token(summary.YieldedShare))),
        AnalyticsEvent.FilesTransferCancelled cancelled => Event("files_transfer_cancelled",
            ("direction", Token(cancelled.Direction)), ("is_folder", cancelled.IsFolder)),
        AnalyticsEvent.FilesTransferPrioritized prioritized => Event(
            "files_transfer_prioritized",
            ("direction", Token(prioritized.Direction)),
            ("is_folder", prioritized.IsFolder), ("on", prioritized.On)),

        _ => throw new ArgumentOutOfRangeException(
            nameof(analyticsEvent), analyticsEvent.GetType().Name,
            "The event has no relay name.")
    };

    /// <summary>
    /// Gives each screen a specific screen_name and a broader screen_class, so reports can group
    /// pages. For example, SettingsSound and SettingsAdvanced both land in class "settings",
    /// LicenceCheck is grouped with "paywall", and SignIn falls under "account". Any enum value
    /// without an arm throws ArgumentOutOfRangeException. Here the thrown value is the screen
    /// itself, while Map's fallback reports the event's type name. Screen views that need extra
    /// parameters, such as the transfers trigger or the onboarding flow, are built directly in Map
    /// and do not come through here.
    /// </summary>
    private static RelayedEvent Screen(AnalyticsScreen screen) => screen switch
    {
        AnalyticsScreen.StatusMenu => ScreenView("statusMenu", "statusMenu"),
        AnalyticsScreen.SettingsGeneral => ScreenView("settings.general", "settings"),
        AnalyticsScreen.SettingsDisplay => ScreenView("settings.display", "settings"),
        AnalyticsScreen.SettingsSound => ScreenView("settings.sound", "settings"),
        AnalyticsScreen.SettingsCamera => ScreenView("settings.camera", "settings"),
        AnalyticsScreen.SettingsConnection => ScreenView("settings.connection", "settings"),
        AnalyticsScreen.SettingsAccount => ScreenView("settings.account", "settings"),
        AnalyticsScreen.SettingsToolbox => ScreenView("settings.toolbox", "settings"),
        AnalyticsScreen.SettingsAdvanced => ScreenView("settings.advanced", "settings"),
        AnalyticsScreen.SettingsAbout => ScreenView("settings.about", "settings"),
        AnalyticsScreen.Acknowledgements => ScreenView("acknowledgements", "acknowledgements"),
        AnalyticsScreen.Paywall => ScreenView("paywall", "paywall"),
        AnalyticsScreen.LicenceCheck => ScreenView("licenceCheck", "paywall"),
        AnalyticsScreen.SignIn => ScreenView("signIn", "account"),
        AnalyticsScreen.ScreenshotEditor => ScreenView("screenshots.editor", "screenshots"),
        AnalyticsScreen.Recording => ScreenView("screenshots.recording", "screenshots"),
        AnalyticsScreen.Transfers => ScreenView("transfers", "transfers"),
        _ => throw new ArgumentOutOfRangeException(
            nameof(screen), screen, "The screen has no relay name.")
    };

    /// <summary>
    /// Tile mode is stored as an integer. The relay's vocabulary names what the
    /// filter does, not where the mode is stored.
    /// </summary>
    private static string TileModeToken(TileMode mode) => mode switch
    {
        TileMode.None => "off",
        TileMode.Overlay or TileMode.OverlayYielding => "layer",
        _ => "full"
    };

    /// <summary>
    /// Builds a screen_view event with exactly two parameters, so SettingsSound becomes screen_name
    /// "settings.sound" with screen_class "settings". Both arguments are always non-null literals
    /// from Screen, so Event's null filter never removes either one. Because Event builds its
    /// dictionary with ToDictionary, a duplicate parameter name in any call would throw. Each
    /// caller must therefore pass distinct names, as this one does.
    /// </summary>
    private static RelayedEvent ScreenView(string name, string screenClass) => Event(
        "screen_view", ("screen_name", name), ("screen_class", screenClass));

    /// <summary>
    /// Builds an event, dropping parameters that have no value. A missing optional parameter
    /// is omitted rather than sent as a placeholder, which would merge real and absent values
    /// into one report row.
    /// </summary>
    private static RelayedEvent Event(string name,
                                      params (string Name, object? Value)[] parameters) =>
        new(name, parameters
            .Where(pair => pair.Value is not null)
            .ToDictionary(pair => pair.Name, pair => pair.Value!));

    /// <summary>
    /// The lower-camel token a value is reported under.
    /// Replace only the values whose name is reported differently.
    /// </summary>
    private static string Token(Enum value) => value switch
    {
        SignInMethod.Email => "emailCode",
        UpdateRequirement.ThisComputer => "thisMac",
        AnalyticsEncoding.HevcBc7 => "hevcBC7",
        AnalyticsEncoding.H264Bc7 => "h264BC7",
        TileLayerReason.ManualBc7 => "manualBC7",
        TileLayerReason.VideoNotHevc => "videoNotHEVC",
        _ => EnumToken.Of(value)
    };
}
