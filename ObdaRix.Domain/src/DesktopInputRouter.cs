using System.Linq;
namespace ObdaRix.Domain;

/// <summary>Decides what each captured event does here: nothing, happens here, or goes across.</summary>
public sealed class DesktopInputRouter
{
    /// <summary>The physical End key.</summary>
    public static readonly ScanCode EndKey = new(37, false);

    public DesktopInputRouter(ShortcutModifiers endModifiers, CaptureOrigin origin)
    {
        this.endModifiers = endModifiers;
        Origin = origin;
        heldAtStart = Origin.HeldModifiers;
        isEndKeyHeldAtStart = Origin.IsEndKeyDown;
        isCapsLockOn = Origin.IsCapsLockOn;
    }

    private const ushort EndKeyUsage = 14;

    private const ushort CapsLockUsage = 57;

    private const long PixelsPerInchAtOneScale = 96;

    /// <summary>Keys whose down event crossed; only these send their release across.</summary>
    private readonly HashSet<ushort> forwardedKeys = [];

    /// <summary>The modifier keys pressed during capture and not yet released.</summary>
    private readonly HashSet<ushort> heldModifiers = [];

    /// <summary>Buttons whose down event crossed and whose up has not.</summary>
    private readonly HashSet<DesktopButton> forwardedButtons = [];

    private readonly TouchpadSwipe swipe = new();

    private readonly DesktopGestures gestures = new();

    private ShortcutModifiers endModifiers;

    private ShortcutModifiers heldAtStart;

    private CaptureOrigin Origin;

    /// <summary>End was already down when capture began; its presses are ignored until it is released.</summary>
    private bool isEndKeyHeldAtStart;

    private bool isCapsLockOn;

    private bool isCapsLockHeld;

    /// <summary>Shortcut and desktop bits for each modifier usage, left and right alike: Control, Shift, Alt, Win.</summary>
    private static readonly (ShortcutModifiers Shortcut, DesktopKeyModifiers Desktop)[] ModifierBits =
    [
        (ShortcutModifiers.Control, DesktopKeyModifiers.Control),
        (ShortcutModifiers.Shift, DesktopKeyModifiers.Shift),
        (ShortcutModifiers.Alt, DesktopKeyModifiers.Option),
        (ShortcutModifiers.Win, DesktopKeyModifiers.Command),
    ];

    public DesktopRoute Route(CapturedInput input) => input switch
    {
        CapturedInput.Key { IsUp: false } key => KeyboardScanCodes.UsageOf(key.Code) is { } usage ? KeyDown(usage) : DesktopRoute.Dropped,
        CapturedInput.Key key => KeyboardScanCodes.UsageOf(key.Code) is { } usage ? KeyUp(usage) : DesktopRoute.Dropped,
        CapturedInput.PointerAt move => Moved(move.Point),
        CapturedInput.Button { IsUp: false } button when forwardedButtons.Add(button.Which) => Press(new DesktopInputEvent.ButtonDown(button.Which)),
        CapturedInput.Button { IsUp: true } button when forwardedButtons.Remove(button.Which) => Forward(new DesktopInputEvent.ButtonUp(button.Which)),
        CapturedInput.Wheel wheel when wheel.IsHorizontal => Forward(new DesktopInputEvent.Scroll(-WheelLines.Thousandths(wheel.Delta), 0)),
        CapturedInput.Wheel wheel => Forward(new DesktopInputEvent.Scroll(0, WheelLines.Thousandths(wheel.Delta))),
        CapturedInput.Touchpad frame when swipe.Read(frame.Contacts) is { } action => new(null, false, gestures.Press(action, Forwarded())),
        _ => DesktopRoute.Dropped,
    };

    private DesktopRoute KeyDown(ushort usage)
    {
        if (usage is CapsLockUsage)
        {
            // Caps Lock toggles only on the first down of a press, since auto-repeat downs arrive
            // while it is held; its key events are never sent across, only its state as a modifier
            // bit.
            isCapsLockOn = !isCapsLockHeld != isCapsLockOn;
            isCapsLockHeld = true;
            return DesktopRoute.Dropped;
        }

        // An End already down at capture start could otherwise end capture at once or send a stray
        // press; it is ignored until its first release.
        if (usage is EndKeyUsage && isEndKeyHeldAtStart)
            return DesktopRoute.Dropped;

        if (KeyboardScanCodes.IsModifier(usage))
            heldModifiers.Add(usage);

        // The End shortcut matches only when the held set equals the end modifiers exactly, so an
        // extra modifier makes End an ordinary key.
        if (usage is EndKeyUsage && Held() == endModifiers)
            return DesktopRoute.End;

        // A repeated down of a key already forwarded is dropped, so only the first down crosses
        // and the release set stays one per key.
        return forwardedKeys.Add(usage) ? Press(new DesktopInputEvent.KeyDown(usage, Forwarded())) : DesktopRoute.Dropped;
    }

    /// <returns>Forwarded only when the key's down event crossed.</returns>
    private DesktopRoute KeyUp(ushort usage)
    {
        if (usage is CapsLockUsage)
        {
            isCapsLockHeld = false;
            return DesktopRoute.Dropped;
        }

        // Any End release clears the start-of-capture hold, whether or not that press was seen.
        isEndKeyHeldAtStart &= usage is not EndKeyUsage;

        if (KeyboardScanCodes.IsModifier(usage))
        {
            heldModifiers.Remove(usage);
            // Releasing a modifier also clears its start-of-capture bit, so a modifier held when
            // capture began stops counting once let go.
            heldAtStart &= ~Bits(usage).Shortcut;
        }

        // A release crosses only if its down crossed, swallowed or not, and it always leaves the
        // forwarded set.
        return forwardedKeys.Remove(usage) ? Forward(new DesktopInputEvent.KeyUp(usage, Forwarded())) : DesktopRoute.Dropped;
    }

    private DesktopRoute Moved(DesktopPoint point)
    {
        // Movement is measured from the parked pointer position, so each event is an offset rather
        // than an absolute point.
        var deltaX = Points(point.X - Origin.Parked.X);
        var deltaY = Points(point.Y - Origin.Parked.Y);
        return deltaX == 0 && deltaY == 0 ? DesktopRoute.Dropped : Forward(new DesktopInputEvent.Move(deltaX, deltaY));
    }

    /// <summary>
    /// Converts pixels to thousandths of a point at 96 per inch: 10 pixels at 192 DPI gives
    /// 10*1000*96/192 = 5000. A zero DPI is treated as 1.
    /// </summary>
    private long Points(int pixels) => pixels * 1000L * PixelsPerInchAtOneScale / Math.Max(Origin.Dpi, 1);

    /// <summary>An event that goes across and does nothing here.</summary>
    private static DesktopRoute Forward(DesktopInputEvent forwarded) => new(forwarded, false, null);

    private DesktopRoute Press(DesktopInputEvent down)
    {
        // Every press that crosses is reported to the gestures before it is forwarded.
        gestures.Pressed();
        return Forward(down);
    }

    private ShortcutModifiers Held() => heldModifiers.Aggregate(heldAtStart, (held, usage) => held | Bits(usage).Shortcut);

    /// <summary>Only the modifiers whose down event crossed, plus Caps Lock when it is on.</summary>
    private DesktopKeyModifiers Forwarded() =>
        forwardedKeys.Where(KeyboardScanCodes.IsModifier).Aggregate(isCapsLockOn ? DesktopKeyModifiers.CapsLock : 0, (held, usage) => held | Bits(usage).Desktop);

    /// <summary>
    /// Left and right usages 0xE0-0xE7 fold onto four entries: 0xE4 and 0xE0 both map to Control.
    /// </summary>
    private static (ShortcutModifiers Shortcut, DesktopKeyModifiers Desktop) Bits(ushort usage) => ModifierBits[(usage - 0xE0) % 4];
}
