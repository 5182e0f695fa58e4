using System.Net;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;
using QualityLevel = ObdaRix.Domain.QualityLevel;

namespace ObdaRix.Tests.Application;

/// <summary>The display sessions, driven from <see cref="ComputerSessions"/> with the engine, the driver and the desktop faked.</summary>
public sealed class DisplaySessionTests
{
    [Fact]
    public void A_known_display_in_sight_extends_the_desktop_and_disconnecting_takes_it_back()
    {
        // Studio is known with a fresh measurement, so finding it connects and streams without
        // asking.
        var rig = new Rig().Start().Stream();

        Assert.IsType<ComputerSessionPhase.Connected>(rig.Row.Session.Phase);
        // HEVC at the panel's 2560x1600 follows from the greeting's offer and the engine's
        // 4096x4096 limit.
        Assert.Equal((CodecKind.Hevc, new PixelSize(2560, 1600)), (rig.Picture.Codec, rig.Picture.Size));
        Assert.Single(rig.Engine.Monitors);

        // Disconnecting must close the streams, remove the virtual monitor and say goodbye before
        // the row goes idle.
        rig.Sessions.Disconnect(Rig.Studio);

        Assert.Empty(rig.Engine.Streams);
        Assert.Empty(rig.Engine.Monitors);
        Assert.Equal("disconnect", rig.Engine.SentOf<GoodbyeNotice>().Single().Reason);
        Assert.Equal(new IdleReason.Ended(SessionEndCause.DisconnectedByUser), rig.Idle);
    }

    [Fact]
    public void A_new_display_added_in_setup_is_measured_and_remembered_and_shows_once_the_setup_lets_go()
    {
        // With no stored measurement, a new display is measured before its picture may start.
        var rig = new Rig(measured: false).Start();
        // The hold is set before connecting, so the picture waits even once the measurement is
        // done.
        rig.Sessions.HoldPictureForSetup(true);
        rig.Find();
        rig.Sessions.Connect(Rig.Studio);
        rig.Answer();
        // A 900 Mbit/s link; the stored rate must land within 50 Mbit/s of it.
        rig.MeasureLink(900);

        var remembered = rig.Known.Saved[Rig.Studio].Measurement(LinkKind.Ethernet);
        Assert.InRange(remembered.SustainedRate!.Value.BitsPerSecond, 850e6, 950e6);
        // Measured and remembered, but still held: no stream starts until the hold is released.
        Assert.Equal(new ComputerSessionPhase.Connecting(ConnectingStep.HeldForSetup), rig.Row.Session.Phase);
        Assert.Empty(rig.Engine.Streams);

        rig.Sessions.HoldPictureForSetup(false);

        Assert.Single(rig.Engine.Streams);
    }

    [Fact]
    public void A_chosen_quality_restarts_the_picture_at_that_level_and_is_remembered_for_the_link()
    {
        var rig = new Rig().Start().Stream();
        // The bit rate before the change; the Low level must come out below it.
        var before = rig.Picture.BitRate;

        rig.Sessions.ChooseQuality(Rig.Studio, QualityChoice.Level(QualityLevel.Low));
        // The new announcement has to be accepted before the session counts as streaming at the
        // new level.
        rig.Accept();

        Assert.Equal("low", rig.Engine.SentOf<StreamAnnouncement>().Last().Quality);
        Assert.True(rig.Picture.BitRate < before);
        Assert.Equal(QualityLevel.Low, ((ComputerSessionPhase.Connected)rig.Row.Session.Phase).Details.Quality);
        // The level is stored per display and per link kind, so Ethernet and Wi-Fi keep their own
        // choices.
        Assert.Equal(QualityLevel.Low, rig.Settings.Read(ComputerSettings.Quality(Rig.Studio, LinkKind.Ethernet)));
    }

    [Theory]
    [InlineData("low", "low")]
    [InlineData("highest", "high")]
    public void A_touch_display_may_ask_for_a_level_only_where_it_is_available(string asked, string shown)
    {
        var rig = new Rig().Start();
        rig.Find("iPad");
        // A sealed dial under key 1 that greets as a touch display.
        rig.Answer(true, 1, "touch");
        rig.Accept();

        // The request comes from the display, not from this PC's settings.
        rig.Engine.Say(new DisplayRequest("quality", asked));

        Assert.Equal(shown, rig.Engine.SentOf<StreamAnnouncement>().Last().Quality);
    }

    [Fact]
    public void Testing_the_connection_shows_the_measured_speed_and_keeps_it_with_the_display()
    {
        var rig = new Rig().Start().Stream();

        rig.Sessions.TestConnection(Rig.Studio);
        // A 400 Mbit/s link; the result shown and the one stored must match, and lie within 20
        // Mbit/s of it.
        rig.MeasureLink(400);

        var shown = Assert.IsType<SpeedTestState.Finished>(rig.Row.SpeedTest).Result.Measurement;
        Assert.InRange(shown.SustainedRate!.Value.BitsPerSecond, 380e6, 420e6);
        // The test result is kept as the display's Ethernet measurement, replacing the one it had.
        Assert.Equal(shown, rig.Known.Saved[Rig.Studio].Measurement(LinkKind.Ethernet));
    }

    [Fact]
    public void A_smoothness_check_measures_the_shown_pattern_and_its_result_can_be_shared()
    {
        var rig = new Rig().Start().Stream();

        rig.Sessions.CheckSmoothness(Rig.Studio);
        // The check waits until the pattern is reported as shown, for the run the board published.
        rig.Sessions.SmoothnessPatternShown(Rig.Studio, rig.Board.Current.Pattern!.Run);
        // Twelve seconds at 60 frames a second give the check its frames to count.
        rig.Play(12);
        rig.Sessions.AnswerSmoothnessShare(Rig.Studio, true).Wait();

        var finished = Assert.IsType<SmoothnessCheckState.Finished>(rig.Row.Smoothness!.State);
        // The pattern leaves the board once the check has finished.
        Assert.Null(rig.Board.Current.Pattern);
        // The shared result must be the same one the row shows as finished.
        Assert.Equal(finished.ResultId, Assert.Single(rig.Sharing.Shared).Finished.Id);
        Assert.Equal(SmoothnessShareState.Shared, rig.Row.Smoothness.Share);
    }

    [Fact]
    public void Naming_Wifi_as_the_preferred_link_moves_a_picture_running_over_Ethernet_onto_Wifi()
    {
        var rig = new Rig().Start();
        // Studio is seen over both links, but with no preference it is dialled over Ethernet
        // first.
        rig.Find(overWifi: true);
        rig.Answer();
        rig.Accept();
        Assert.Equal(IPAddress.Parse("fe80::2"), rig.Engine.Dials[0].Dial.IPv6.Address);

        // Changing the preference redials over the named class; the display then answers and
        // accepts again.
        rig.Sessions.ChangeLinkPreferences(Rig.Studio, preferences => preferences with { PreferredClass = PreferredLinkClass.Wifi });
        rig.Answer();
        rig.Accept();

        // The Wi-Fi endpoint is fe80::3 on port 47001, as set up in Rig.Seen.
        Assert.Equal(IPAddress.Parse("fe80::3"), rig.Engine.Dials[^1].Dial.IPv6.Address);
        // The Ethernet session is closed once the Wi-Fi one streams, so two pictures never run at
        // once.
        Assert.Contains(rig.Engine.Dials[0].Session, rig.Engine.Closed);
        Assert.Equal(LinkKind.Wifi, ((ComputerSessionPhase.Connected)rig.Row.Session.Phase).Details.Link);
        Assert.Equal(PreferredLinkClass.Wifi, rig.Settings.Read(ComputerSettings.PreferredConnection(Rig.Studio)));
    }

    [Fact]
    public void An_encoding_setting_retunes_the_running_picture_and_resetting_puts_the_defaults_back()
    {
        var rig = new Rig().Start().Stream();

        rig.Sessions.ChooseFrameRateCap(Rig.Studio, FrameRateCap.Thirty);
        Assert.Equal(30, rig.Picture.FrameRateCap!.Value.FramesPerSecond);

        // Resetting is asynchronous and must finish before the defaults are read.
        rig.Sessions.ResetAdvanced(Rig.Studio).Wait();
        // Reset puts back the 60-frame cap and writes it to the settings, not only to the stream.
        Assert.Equal(60, rig.Picture.FrameRateCap!.Value.FramesPerSecond);
        Assert.Equal(FrameRateCap.Sixty, rig.Settings.Read(ComputerSettings.FrameRateCap(Rig.Studio)));
    }

    [Fact]
    public void The_chosen_graphics_card_renders_the_next_display_and_stays_chosen()
    {
        var rig = new Rig().Start();
        Assert.Equal(["Built-in GPU", "Discrete GPU"], rig.Sessions.GraphicsCards.Listing().Select(card => card.Name));

        // The card is chosen by its instance path before the display connects, so the new monitor
        // is added on that card.
        rig.Sessions.GraphicsCards.Choose("PCI\\VEN_5678");
        rig.Stream();

        // The monitor's output adapter follows the engine's render adapter, which the choice
        // switched.
        Assert.Equal(Engine.OtherGpu, rig.Picture.Output.Adapter);
        Assert.Equal("PCI\\VEN_5678", rig.Settings.Read(ComputerSettings.GraphicsCard));
    }

    [Fact]
    public void A_chosen_brightness_reaches_a_panel_that_reported_its_own()
    {
        var rig = new Rig().Start().Stream();
        rig.Sessions.ChooseBrightness(Rig.Studio, new PanelBrightness(500_000));
        // No request is sent until the panel has reported a brightness of its own.
        Assert.Empty(rig.Engine.SentOf<BrightnessRequest>());

        rig.Engine.Say(new BrightnessState(800_000));
        rig.Sessions.ChooseBrightness(Rig.Studio, new PanelBrightness(300_000));

        // The request and the row carry the later choice; the earlier one was never sent.
        Assert.Equal(300_000, rig.Engine.SentOf<BrightnessRequest>().Single().LevelMillionths);
        Assert.Equal(new PanelBrightness(300_000), rig.Row.Brightness);
    }

    [Fact]
    public void A_touch_on_a_sealed_pinned_display_lands_on_its_monitor_and_its_keyboard_is_let_go_when_switched_off()
    {
        var rig = new Rig().Start();
        rig.Find("iPad");
        // The display offers touch and keyboard-and-mouse, so touches are posted as pointer input.
        rig.Answer(true, 1, "touch", "keyboardMouse");
        rig.Accept();

        // The press sits at half the width and a quarter of the height, in millionths of the
        // panel.
        rig.Engine.Say(new PointerEvents([new PointerSample("press", "primary", 500_000, 250_000, 0)]));
        rig.Sessions.ChooseKeyboardMouse(Rig.Studio, false);

        // The fake places the monitor to the left of the origin, so its Left is minus its width.
        var monitor = rig.Engine.Bounds(rig.Picture.Output)!.Value;
        var press = rig.Input.Pointers[0];
        // For a 2560x1600 monitor: X = -2560 + 1280 = -1280 and Y = 1600 / 4 = 400.
        Assert.Equal((monitor.Left + monitor.Width / 2, monitor.Height / 4, ObdaRix.Application.PointerButton.Primary), (press.X, press.Y, press.Pressed));
        // Switching keyboard and mouse off is reported back to the display as "turnedOff" after
        // "ready".
        Assert.Equal(["ready", "turnedOff"], rig.Engine.SentOf<KeyboardMouseState>().Select(state => state.State));
    }

    [Fact]
    public void Forgetting_a_display_ends_it_and_erases_what_was_remembered_of_it()
    {
        var rig = new Rig().Start().Stream();
        // A frame-rate cap is stored under Studio's id, so forgetting must remove it as well.
        rig.Sessions.ChooseFrameRateCap(Rig.Studio, FrameRateCap.Thirty);

        rig.Sessions.Forget(Rig.Studio);

        Assert.Empty(rig.Known.Saved);
        // Every setting whose name holds Studio's id must be gone.
        Assert.DoesNotContain(rig.Settings.Values.Keys, key => key.Contains(Rig.Studio.ToString()));
        Assert.Equal([Rig.Studio], rig.Engine.ForgottenConnectors);
        Assert.Empty(rig.Engine.Monitors);
        Assert.Empty(rig.Board.Current.Displays);
        // Forgetting ends the session, but Studio stays in sight and goes back to the nearby list.
        Assert.Equal(Rig.Studio, Assert.Single(rig.Board.Current.Nearby).Id);
    }

    [Fact]
    public void A_display_whose_identity_changed_is_refused_until_trusted_again_and_encryption_seals_every_dial()
    {
        var rig = new Rig().Start();
        rig.Find();
        // The first dial is sealed under key 1, which pins that key for the dials that follow.
        rig.Answer(true, 1);
        rig.Engine.Listener.Closed(new ConnectionClose(ConnectionCloseReason.PeerClosed));
        // One second later the sessions dial again, pinned to the key they saw.
        rig.Clock.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(Rig.Key(1), rig.Engine.Dials[^1].Dial.PinnedIdentity);

        // Refusing an untrusted dial ends the attempt as a changed identity, with no retry.
        rig.Engine.Listener.Closed(new ConnectionClose(ConnectionCloseReason.Untrusted));
        Assert.Equal(new IdleReason.StartFailed(SessionFailure.DisplayIdentityChanged), rig.Idle);

        rig.Sessions.TrustAgain(Rig.Studio);
        // Trusting again dials without a pinned key, so a new key can be accepted.
        Assert.Null(rig.Engine.Dials[^1].Dial.PinnedIdentity);

        rig.Sessions.ChangeEncryption(true).Wait();
        // After encryption is switched on, the next dial one second later is sealed in full.
        rig.Clock.Advance(TimeSpan.FromSeconds(1));
        Assert.Equal(SealMode.All, rig.Engine.Dials[^1].Dial.Seal);
    }

    [Fact]
    public void The_statistics_overlay_follows_the_switch_and_readouts_come_every_second_while_connected()
    {
        var rig = new Rig().Start().Stream();
        IReadOnlyDictionary<InstallationId, StreamReadout>? readouts = null;
        rig.Sessions.ReadoutsChanged += latest => readouts = latest;
        // Statistics are set before the overlay is shown, so the first readout finds them.
        rig.Engine.Statistics = Rig.Counted(60);

        rig.Sessions.ShowStatisticsOverlay(true);
        // One second passes so the once-a-second readout fires.
        rig.Clock.Advance(TimeSpan.FromSeconds(1));

        Assert.True(rig.Engine.SentOf<OverlayState>().Last().Visible);
        Assert.Equal(CodecKind.Hevc, readouts![Rig.Studio].Codec);
    }

    [Fact]
    public void Sleep_tells_the_display_and_the_board_and_waking_tells_them_back()
    {
        var rig = new Rig().Start().Stream();

        // Waiting lets the sleep notice go out before the board is read.
        rig.Sessions.SystemWillSleep().Wait();
        Assert.True(rig.Board.Current.IsAsleep);
        Assert.Equal("systemSleep", rig.Engine.SentOf<SleepNotice>().Single().Reason);

        rig.Sessions.SystemDidWake();
        Assert.False(rig.Board.Current.IsAsleep);
        // Waking sends one notice and keeps the same connected session.
        Assert.Single(rig.Engine.SentOf<WakeNotice>());
        Assert.IsType<ComputerSessionPhase.Connected>(rig.Row.Session.Phase);
    }

    [Fact]
    public void A_display_put_in_the_background_keeps_its_session_and_comes_back_without_dialling_again()
    {
        var rig = new Rig().Start().Stream();

        // "away" means the display itself went to the background, not this PC.
        rig.Engine.Say(new SleepNotice("away"));
        Assert.True(((ComputerSessionPhase.Connected)rig.Row.Session.Phase).Details.IsInBackground);
        // Twenty seconds in the background must not drop the session.
        rig.Clock.Advance(TimeSpan.FromSeconds(20));
        rig.Engine.Say(new WakeNotice());

        Assert.False(((ComputerSessionPhase.Connected)rig.Row.Session.Phase).Details.IsInBackground);
        // One dial and one stream: coming back reuses both.
        Assert.Single(rig.Engine.Dials);
        Assert.Single(rig.Engine.Streams);
    }

    [Theory]
    [InlineData(SessionEnd.Shutdown, new[] { "shutDown" })]
    [InlineData(SessionEnd.AppClosed, new string[0])]
    public void When_Windows_shuts_down_a_display_sharing_power_is_asked_to_shut_down_too(SessionEnd end, string[] asked)
    {
        // The display offers "power", and Pro lets this PC use it.
        var rig = new Rig().Start().Pro().Stream("power");

        rig.Sessions.SessionEnding(end).Wait();

        Assert.Equal(asked, rig.Engine.SentOf<PowerRequest>().Select(request => request.Cause));
        // Either way the display is told goodbye with "quit".
        Assert.Equal("quit", rig.Engine.SentOf<GoodbyeNotice>().Single().Reason);
    }

    [Theory]
    [InlineData(false, "quit", SessionEndCause.AppQuit)]
    [InlineData(true, "update", SessionEndCause.AppUpdating)]
    public void And_55_quitting_says_goodbye_to_every_display_and_takes_its_monitor_away(bool forUpdate, string farewell, SessionEndCause cause)
    {
        var rig = new Rig().Start().Stream();

        rig.Sessions.Quit(forUpdate).Wait();
        // Finding Studio again after quitting must not dial it; the single dial is the first one.
        rig.Find();

        Assert.Equal(farewell, rig.Engine.SentOf<GoodbyeNotice>().Single().Reason);
        // Quitting takes the virtual monitor away, whether or not an update follows.
        Assert.Empty(rig.Engine.Monitors);
        Assert.Single(rig.Engine.Dials);
        Assert.Equal(new IdleReason.Ended(cause), rig.Idle);
    }

    [Fact]
    public void A_session_is_counted_when_its_picture_starts_and_when_it_ends()
    {
        var rig = new Rig().Start().Stream();
        rig.Sessions.Disconnect(Rig.Studio);

        var started = rig.Analytics.Events.OfType<AnalyticsEvent.ComputerSessionStarted>().Single();
        var ended = rig.Analytics.Events.OfType<AnalyticsEvent.ComputerSessionEnded>().Single();
        // The start event is recorded when the picture starts, with the link and quality it
        // started on.
        Assert.Equal((LinkKind.Ethernet, QualityLevel.High), (started.Link, started.Quality));
        Assert.Equal((LinkKind.Ethernet, SessionEndCause.DisconnectedByUser), (ended.Link, ended.EndCause));
    }

    [Fact]
    public void While_another_session_holds_the_console_the_displays_go_to_the_Host_and_come_back_after()
    {
        var host = new ConsoleHost();
        // With a pipe to the Host service, this App publishes its displays to it.
        var rig = new Rig(console: host).Start();
        // The Host attaches before the display streams, so the stream is published.
        host.Listener!.Attached(new ConsoleAttached(4, [], ConsoleCounters.None, true));
        rig.Stream();
        Assert.Contains(host.Published, published => published.Displays.Any(display => display.Id == Rig.Studio));

        // Another session holding the console hands Studio to the Host and ends here as handed
        // over.
        rig.Sessions.ConsoleChanged(new ConsoleState(false, true, false, 2));
        Assert.Equal([Rig.Studio], Assert.Single(host.Handed).Displays);
        Assert.Equal(new IdleReason.Ended(SessionEndCause.PeerHandedOver), rig.Idle);

        // Getting the console back (session 1) dials Studio again, so there are two dials in all.
        rig.Sessions.ConsoleChanged(new ConsoleState(false, false, false, 1));

        Assert.Equal(2, rig.Engine.Dials.Count);
    }
}
