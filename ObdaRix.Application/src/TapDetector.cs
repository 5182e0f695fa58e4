using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

// The phone reports the gesture itself, so the desktop only confirms the press
// was real: a contact that moves or shakes away arrives as a cancel, never as a
// tap.
internal sealed class TapDetector
{
    private PicturePoint? press;

    // The gesture may begin in one message and end in another, so the press
    // position is kept between them; the last tap in a message wins.
    public PicturePoint? Tap(PointerEvents input) =>
        input.Samples.Aggregate<PointerSample, PicturePoint?>(null, (tap, sample) =>
            Pointer(sample) ?? tap);

    public PicturePoint? Tap(PenEvents input) =>
        input.Samples.Aggregate<PenSample, PicturePoint?>(null, (tap, sample) =>
            Pen(sample) ?? tap);

    private PicturePoint? Pointer(PointerSample sample)
    {
        bool primary = sample.Button == "primary";
        switch (sample.Phase)
        {
            case "press":
                // A non-primary press clears the stored position, so its release can never produce
                // a tap.
                press = primary ? KeyboardWire.Point(sample.X, sample.Y) : null;
                return null;
            case "release":
                return Complete(primary);
            case "cancel":
                press = null;
                return null;
            default:
                return null;
        }
    }

    // The pen's phases are down/up/cancel/leave, with leave abandoning a press.
    private PicturePoint? Pen(PenSample sample)
    {
        switch (sample.Phase)
        {
            case "down":
                // Every pen down counts as primary; its up completes the tap.
                press = KeyboardWire.Point(sample.X, sample.Y);
                return null;
            case "up":
                return Complete(primary: true);
            case "cancel":
            case "leave":
                press = null;
                return null;
            default:
                return null;
        }
    }

    private PicturePoint? Complete(bool primary)
    {
        // The press is cleared either way, so a second release without a new press yields nothing.
        var tap = primary ? press : null;
        press = null;
        return tap;
    }
}
