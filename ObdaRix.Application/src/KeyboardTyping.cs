using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

// The keyboard half of the input path: owns the caps-lock state rather than
// watching it, releases what a dropped connection left held, and repeats a held
// key on the injector's own schedule.
internal sealed class KeyboardTyping
{
    // HID usages of the left and right Control keys.
    private const ushort LeftControlUsage = 224;
    private const ushort RightControlUsage = 228;

    private IKeyInjector keys;
    private IClock clock;
    private readonly HeldKeys held = new();
    private readonly MailboxTimers<ScanCode> repeats;

    // Injection and timers are serialized by one mailbox because the repeat timer
    // must consult held state and never restart a key that just came up.
    public KeyboardTyping(IKeyInjector keys, IClock clock, Action<Action> post)
    {
        this.keys = keys;
        this.clock = clock;
        repeats = new MailboxTimers<ScanCode>(this.clock, post);
    }

    public void Handle(KeyEvents message)
    {
        foreach (var keyboardEvent in KeyboardWire.Events(message))
        {
            Handle(keyboardEvent);
        }
    }

    public void Handle(KeyboardMouseSample sample)
    {
        if (KeyboardWire.Event(sample) is { } keyboardEvent)
        {
            Handle(keyboardEvent);
        }
    }

    // Control goes down (only if the user isn't already holding one) before a
    // modified click and up after it.
    public bool PressControl()
    {
        // Control is pressed only when neither Control is held; the result tells ReleaseControl
        // whether to undo it, so a user's own Control stays down.
        bool pressed = !held.Holds(LeftControlUsage)
            && !held.Holds(RightControlUsage);
        if (pressed)
        {
            keys.Press(KeyboardScanCodes.LeftControl);
        }
        return pressed;
    }

    public void ReleaseControl(bool pressed)
    {
        if (pressed)
        {
            keys.Release(KeyboardScanCodes.LeftControl);
        }
    }

    private void Handle(KeyboardEvent keyboardEvent)
    {
        switch (keyboardEvent)
        {
            case KeyboardEvent.KeyDown down:
                if (KeyboardScanCodes.Of(down.Usage) is { } downKey)
                {
                    Press(down, downKey);
                }
                break;
            case KeyboardEvent.KeyUp up:
                // A key-up is released only if HeldKeys still held that usage, so a duplicate or
                // stray up sends no extra release.
                if (KeyboardScanCodes.Of(up.Usage) is { } upKey && held.Release(up.Usage))
                {
                    keys.Release(upKey);
                    // Repeat timers stop only when no held key is repeating any more; releasing
                    // some other key leaves a running repeat alone.
                    if (held.Repeating is null)
                    {
                        repeats.CancelAll();
                    }
                }
                break;
            case KeyboardEvent.Text text:
                keys.Type(text.Value);
                break;
        }
    }

    public void ReleaseAll()
    {
        // Timers are cancelled before releasing, so no repeat fires for a key released here.
        repeats.CancelAll();
        foreach (ushort usage in held.ReleaseAll())
        {
            if (KeyboardScanCodes.Of(usage) is { } key)
            {
                keys.Release(key);
            }
        }
    }

    private void Press(KeyboardEvent.KeyDown down, ScanCode key)
    {
        // The sync runs before the key goes down so the key lands with the caps-lock state the
        // phone reported.
        if (down.CapsLock != keys.IsCapsLockOn())
        {
            // One tap brings the actual caps-lock state in line with the one the
            // phone reported.
            keys.Press(KeyboardScanCodes.CapsLock);
            keys.Release(KeyboardScanCodes.CapsLock);
        }
        held.Press(down.Usage);
        keys.Press(key);
        if (held.Repeating == down.Usage)
        {
            StartRepeat(key);
        }
    }

    // The repeat schedule is read once for the key going down, so a rate change
    // takes effect on the next press.
    private void StartRepeat(ScanCode key)
    {
        // Only one key repeats at a time; a newer repeating key replaces the previous schedule.
        repeats.CancelAll();
        var schedule = keys.RepeatSchedule();
        var pressedAt = clock.Now;
        Arm();

        // Each firing re-arms with a delay measured from the original press, so the schedule
        // decides the first delay and the steady rate.
        void Arm() => repeats.Arm(key, schedule.NextRepeat(clock.Now, pressedAt) - clock.Now,
            () =>
            {
                keys.Press(key);
                Arm();
            });
    }
}
