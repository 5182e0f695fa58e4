using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>The app's own settings and shell: reviews, updates, the sign-in screen's Host service and resetting everything.</summary>
public sealed class AppShellTests
{
    private static readonly DateTimeOffset Now = DateTimeOffset.UnixEpoch;

    [Fact]
    public void A_buyer_is_asked_for_a_review_after_two_weeks_and_the_review_page_opens_once()
    {
        var settings = new Settings();
        var opener = new Opener();
        var prompt = new ReviewPrompt(settings, opener, new Analytics());
        prompt.Start(Now);
        var licence = Backend.Licensed;

        // Thirteen days is short of the wait, and an unpaid account is never asked, even after
        // twenty days.
        Assert.Equal(ReviewPromptStep.Hidden, prompt.Step(null, licence, Now + TimeSpan.FromDays(13)));
        Assert.Equal(ReviewPromptStep.Hidden, prompt.Step(null, Backend.Unpaid, Now + TimeSpan.FromDays(20)));
        Assert.Equal(ReviewPromptStep.Asking, prompt.Step(null, licence, Now + ReviewPrompt.WaitAfterFirstUse));
        prompt.Answer(liked: true);
        Assert.Equal(ReviewPromptStep.Liked, prompt.Step(null, licence, Now + ReviewPrompt.WaitAfterFirstUse));

        // After the review page opens, the prompt stays hidden, even at the same moment.
        prompt.OpenReview().Wait();

        Assert.Equal([ReviewPrompt.ReviewPage], opener.Opened);
        Assert.Equal(ReviewPromptStep.Hidden, prompt.Step(null, licence, Now + ReviewPrompt.WaitAfterFirstUse));
    }

    [Fact]
    public void A_check_shows_the_version_found_until_an_install_is_asked_for()
    {
        var updater = new Updater();
        var updates = new UpdateUseCases(updater, new Analytics());

        updates.CheckNow();
        Assert.Equal(UpdateStatus.Checking, updates.Status);
        updater.End(UpdateStatus.Found, "2.1");
        // The failure that follows does not clear the version already found.
        updater.End(UpdateStatus.Failed, "");
        updates.InstallNow();

        // Asking to install reports Checking again and keeps the found version for display.
        Assert.Equal((UpdateStatus.Checking, "2.1"), (updates.Status, updates.FoundVersion));
        Assert.Equal(["check", "install"], updater.Asked);
        // Without an updater, updates are shown as disabled.
        Assert.Equal(UpdateStatus.Disabled, new UpdateUseCases(null, new Analytics()).Status);
    }

    [Fact]
    public void The_sign_in_screen_starts_the_Host_service_and_says_so_when_it_cannot()
    {
        var rig = new Rig();
        rig.Host.Starts = false;
        rig.Start().Pro();
        // Advancing by zero lets the scheduled start attempt run so its outcome is visible.
        rig.Clock.Advance(TimeSpan.Zero);
        Assert.True(rig.Sessions.IsHostUnavailable);

        // Turning the sign-in screen off clears the unavailable notice.
        rig.Sessions.SetShowsSignInScreen(false);
        Assert.False(rig.Sessions.IsHostUnavailable);
        rig.Host.Starts = true;
        rig.Sessions.SetShowsSignInScreen(true);
        rig.Clock.Advance(TimeSpan.Zero);
        rig.Stream();

        Assert.Equal(HostServiceState.Running, rig.Host.State);
        Assert.False(rig.Sessions.IsHostUnavailable);
        Assert.True(rig.Sessions.ShowsSecureScreens);
        Assert.True(rig.Engine.Dials.Single().Dial.ShowsSecureScreens);
    }

    [Fact]
    public void Resetting_all_settings_turns_the_features_off_and_streams_on_the_defaults()
    {
        var rig = new Rig().Start().Pro().Stream("sound", "camera");
        rig.Engine.Say(new SoundState("ready", "builtIn", false));
        rig.Engine.Say(new CameraState("ready", 1920, 1080, 30));
        rig.Sound.Choose(Rig.Studio, true);
        rig.Camera.Choose(Rig.Studio, true);
        rig.Files.SetShowsDisplayFiles(true);
        rig.Sessions.ChooseFrameRateCap(Rig.Studio, FrameRateCap.Thirty);
        rig.Windows.SetModifiers(WindowShortcutRow.Snap, ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win);

        rig.Sessions.ResetAllSettings().Wait();
        // Window keys are re-registered after the settings reset, so they fall back to their
        // defaults.
        rig.Windows.SettingsWereReset();

        Assert.Empty(rig.Engine.Media);
        Assert.Empty(rig.Cameras.Listed);
        Assert.False(rig.Files.IsOn);
        Assert.Equal(60, rig.Picture.FrameRateCap!.Value.FramesPerSecond);
        Assert.Equal(ShortcutModifierSets.SnapDefault, rig.WindowKeys.Registered[WindowShortcutRow.Snap]);
        // No stored key covered by the reset may remain.
        Assert.DoesNotContain(rig.Settings.Values.Keys, SettingsReset.CoversAll);
        // Known computers survive the reset.
        Assert.Contains(Rig.Studio, rig.Known.Saved.Keys);
    }
}
