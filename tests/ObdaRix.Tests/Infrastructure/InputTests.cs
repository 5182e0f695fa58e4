using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Tests.Infrastructure;

public class InputTests
{
    private static readonly InstallationId Display = new(Guid.NewGuid());
    private static readonly InstallationId Other = new(Guid.NewGuid());

    /// <summary>
    /// Each pixel maps to its centre in 0..65535: pixel 0 of 1920 gives 65536 / 3840, about 17.
    /// Pixels outside the extent clamp, and a zero extent gives 0.
    /// </summary>
    [Theory]
    [InlineData(0, 0, 1920, 17)]
    [InlineData(1919, 0, 1920, 65518)]
    [InlineData(-100, 0, 1920, 0)]
    [InlineData(5000, 0, 1920, 65535)]
    [InlineData(10, 0, 0, 0)]
    public void Normalize_maps_a_pixel_into_SendInput_space(int value, int origin, int extent, int expected) =>
        Assert.Equal(expected, CoordinateMapping.Normalize(value, origin, extent));

    [Fact]
    public void HeldOnPath_keeps_a_touch_on_the_monitor_its_step_crosses_last()
    {
        DesktopRect left = new(0, 0, 1920, 1080), right = new(1920, 0, 1366, 1024);

        // The step runs past the right monitor, so the point is held at that monitor's last
        // column, 1920 + 1365.
        Assert.Equal(new DesktopPoint(1920 + 1365, 700), CoordinateMapping.HeldOnPath(new(1800, 700), new(4000, 700), [left, right]));
        // The step leaves the left monitor through its bottom edge before it reaches x 1920, so
        // the point is held at the left monitor's last pixel.
        Assert.Equal(new DesktopPoint(1919, 1079), CoordinateMapping.HeldOnPath(new(1000, 500), new(1950, 1500), [left, right]));
        // With no monitors there is nowhere to hold the touch.
        Assert.Null(CoordinateMapping.HeldOnPath(new(0, 0), new(1, 1), []));
    }

    [Fact]
    public void A_press_and_its_release_are_built_for_the_display_that_holds_the_button()
    {
        var builder = new InputMessageBuilder();

        var press = builder.Pointer(Display, new PointerUpdate(10, 20, Pressed: PointerButton.Secondary), 5).ToArray();
        var elsewhere = builder.Pointer(Other, new PointerUpdate(1, 2), 6).ToArray();
        var release = builder.Pointer(Display, new PointerUpdate(11, 21, Released: PointerButton.Secondary), 7).ToArray();

        var down = Assert.Single(press);
        Assert.Equal((0x50494453u, 3u, 1u, 1u, 10, 20, 5u), (down.Magic, down.Kind, down.PointerId, down.Flags, down.X, down.Y, down.Time));
        // Another display gets nothing while this one holds the button.
        Assert.Empty(elsewhere);
        Assert.Equal(2u, Assert.Single(release).Flags);
        // The release ends the hold, so the builder is no longer holding anything.
        Assert.False(builder.Holding);
    }

    [Fact]
    public void A_pen_sample_carries_pressure_only_in_contact()
    {
        var builder = new InputMessageBuilder();
        var pose = new PenPose(4095, 4500, -4500, 0);

        var hover = Assert.Single(builder.Pen(Display, new PenUpdate(10.7, 20.2, PenState.InRange, pose), 1).ToArray());
        var touch = Assert.Single(builder.Pen(Display, new PenUpdate(10, 20, PenState.InRange | PenState.InContact | PenState.Barrel, pose), 2).ToArray());

        // The hover's coordinates 10.7 and 20.2 are truncated to 10 and 20, and the hover carries
        // no pressure because the pen is out of contact.
        Assert.Equal((1u, 4u, 10, 20, 0u), (hover.Kind, hover.Flags, hover.X, hover.Y, hover.Pressure));
        // Contact gives full injection pressure, and tilt shrinks by 100: 4500 becomes 45.
        Assert.Equal((1u | 4u | 8u, (uint)PenUnits.InjectionPressureMaximum, 45, -45), (touch.Flags, touch.Pressure, touch.TiltX, touch.TiltY));
        // While the pen is in range on one display, samples from another produce nothing.
        Assert.Empty(builder.Pen(Other, new PenUpdate(0, 0, PenState.InRange, pose), 3).ToArray());
    }

    [Fact]
    public void A_key_goes_down_and_up_by_its_scan_code_on_the_secure_link()
    {
        var link = new Link();
        var keys = new KeyInjector(null, link);

        keys.Press(new ScanCode(0x4B, true));
        keys.Release(new ScanCode(0x4B, true));
        keys.Release(new ScanCode(0x1E, false));

        // Only two messages arrive, because releasing 0x1E, which was never pressed, sends
        // nothing.
        Assert.Equal(new[] { (5u, 0x4Bu, 0x101u), (5u, 0x4Bu, 0x102u) }, link.Sent.Select(message => (message.Kind, message.PointerId, message.Flags)));
    }

    private sealed class Link : IInputLink
    {
        public List<SdInputMessage> Sent { get; } = [];

        public bool TrySend(ReadOnlySpan<byte> messages)
        {
            // The span cannot outlive the call, so the reinterpreted messages are copied out.
            Sent.AddRange(MemoryMarshal.Cast<byte, SdInputMessage>(messages).ToArray());
            return true;
        }
    }
}
