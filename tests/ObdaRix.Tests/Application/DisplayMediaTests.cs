using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>What rides on a display's connection: its sound, its camera, and sleeping and waking it with this PC.</summary>
public sealed class DisplayMediaTests
{
    [Fact]
    public void The_chosen_display_plays_this_PC_sound_and_its_volume_reaches_the_PC()
    {
        // The display offers the "sound" feature in its greeting, which the sound choice needs.
        var rig = new Rig().Start().Stream("sound");
        // The display reports its sound as ready before it is chosen, so choosing can open the
        // channel at once.
        rig.Engine.Say(new SoundState("ready", "builtIn", false));

        rig.Sound.Choose(Rig.Studio, true);
        // Volume arrives in millionths: 200_000 / 1_000_000 = 0.2, which is the level written to
        // the PC's output.
        rig.Engine.Say(new SoundVolumeState(200_000, false, true, true));

        // Exactly one media channel is open, and it carries sound for Studio.
        Assert.Equal((MediaChannel.Sound, Rig.Studio), Assert.Single(rig.Engine.Media.Values));
        Assert.Equal(0.2, rig.Volume.Written.Last().Level, 3);
        Assert.IsType<SoundFact.On>(rig.Sound.Current.Single().Fact);
    }

    [Fact]
    public void A_chosen_camera_is_listed_in_Windows_and_streams_while_an_app_uses_it()
    {
        // The display offers the "camera" feature in its greeting.
        var rig = new Rig().Start().Stream("camera");
        // The camera reports 1920x1440 at 30 frames, and that size becomes the largest one listed
        // in Windows.
        rig.Engine.Say(new CameraState("ready", 1920, 1440, 30));

        rig.Camera.Choose(Rig.Studio, true);
        var listed = rig.Cameras.Listed[Rig.Studio];
        Assert.Equal(("Studio", new PixelSize(1920, 1440)), (listed.Name, listed.Largest));
        // Listing the camera opens no media; only demand from an app does.
        Assert.Empty(rig.Engine.Media);

        // An app asking for 1280x720 at 30 is what opens the channel and sets the format sent to
        // the display.
        listed.Listener.DemandChanged(new CameraDemand(new PixelSize(1280, 720), new FrameRate(30)));

        Assert.Equal((MediaChannel.Camera, Rig.Studio), Assert.Single(rig.Engine.Media.Values));
        Assert.Equal(new CameraFormatRequest(1280, 720, 30), rig.Engine.SentOf<CameraFormatRequest>().Last());
    }

    [Fact]
    public void With_Pro_a_display_sleeps_with_the_PC_is_woken_with_it_and_can_light_its_screens()
    {
        // Power features need Pro, so Pro is granted before the display connects and offers them.
        var rig = new Rig().Start().Pro().Stream("power", "secureScreen");
        // The display names the address its wake packets are sent to.
        rig.Engine.Say(new WakeAddresses(["a4:83:e7:01:02:03"]));

        // Waiting lets sleeping finish telling the display before the wake steps run.
        rig.Sessions.SystemWillSleep().Wait();
        rig.Sessions.SystemDidWake();
        // The wake packet goes out only on DidWake, after the sessions have seen the system wake.
        rig.Power.DidWake();
        // The display asking for a wake is what lights this PC's screens.
        rig.Engine.Say(new WakeRequest());

        Assert.Equal("sleep", rig.Engine.SentOf<PowerRequest>().Single().Cause);
        // A magic packet opens with six bytes and then repeats the address, so bytes 6 and 8 are
        // the address's first and third bytes; port 9 is the usual one for such packets.
        var (packet, port) = rig.Sounds.Packets[0];
        Assert.Equal((9, 0xa4, 0xe7), (port, packet[6], packet[8]));
        Assert.Equal(1, rig.Sounds.ScreensLit);
    }
}
