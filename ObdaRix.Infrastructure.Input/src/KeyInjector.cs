using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Presses, releases and types keys from displays: through the helper on the user's desktop when
/// that desktop is reachable, through the secure link otherwise, and directly once the helper has
/// failed. Like <see cref="InputPoster"/>, the route is chosen again only while no key is held.
/// </summary>
public sealed partial class KeyInjector : IKeyInjector
{
    private const uint Magic = 0x50494453u;
    private const uint Version = 0x00010007u;
    private const uint Key = 5, Character = 6;
    private const uint Down = 1, Up = 2, Extended = 0x100;
    private const int CapsLock = 0x14;

    private readonly OwnKeyboard? own;
    private readonly IInputLink secure;
    private readonly Lock gate = new();
    private readonly HashSet<ScanCode> held = [];
    private Route route;

    /// <summary>Sends all keys through the secure link, with no desktop of its own.</summary>
    public KeyInjector(SecureInputLink secure) : this((OwnKeyboard?)null, secure) { }

    public KeyInjector(HelperPipe helper, SecureInputLink secure)
        : this(new OwnKeyboard(helper, new KeyboardOutput(), InputDesktop.IsReachable), secure) { }

    internal KeyInjector(OwnKeyboard? own, IInputLink secure)
    {
        this.own = own;
        this.secure = secure;
    }

    public unsafe KeyRepeatSchedule RepeatSchedule()
    {
        int delay = 1, speed = 31;
        Injection.SystemParametersInfoW(Injection.GetKeyboardDelay, 0, &delay, 0);
        Injection.SystemParametersInfoW(Injection.GetKeyboardSpeed, 0, &speed, 0);
        return KeyRepeatSchedule.FromSystemSteps(delay, speed);
    }

    public bool IsCapsLockOn() => (User32.GetKeyState(CapsLock) & 1) != 0;

    public void Press(ScanCode key) => Send(key, down: true);

    public void Release(ScanCode key) => Send(key, down: false);

    public void Type(string text)
    {
        if (text.Length == 0) return;
        var batch = new SdInputMessage[text.Length * 2];
        for (var index = 0; index < text.Length; index++)
        {
            batch[2 * index] = Message(Character, text[index], Down);
            batch[2 * index + 1] = Message(Character, text[index], Up);
        }
        using var _ = gate.EnterScope();
        Deliver(batch, held.Count == 0);
    }

    private void Send(ScanCode key, bool down)
    {
        using var _ = gate.EnterScope();
        var free = held.Count == 0;
        // A release is sent only for a key seen going down, so a stray up never reaches the target.
        if (down) held.Add(key);
        else if (!held.Remove(key)) return;
        Deliver([Message(Key, key.Code, (down ? Down : Up) | (key.IsExtended ? Extended : 0))], free);
    }

    /// <summary>Sends on the current route; a route that fails while keys are held forgets them.</summary>
    private void Deliver(ReadOnlySpan<SdInputMessage> batch, bool free)
    {
        if (free) route = own is not null && own.IsReachable() ? Route.Helper : Route.Secure;
        var bytes = MemoryMarshal.AsBytes(batch);

        if (route == Route.Secure)
        {
            if (!secure.TrySend(bytes) && !free) held.Clear();
            return;
        }
        if (route == Route.Helper)
        {
            if (own!.Helper.TrySend(bytes)) return;
            route = Route.Here;
            // The direct output never saw the held keys go down, so they are forgotten.
            if (!free)
            {
                held.Clear();
                return;
            }
        }
        own!.Direct.Deliver(batch);
    }

    private static SdInputMessage Message(uint kind, uint code, uint flags) => new()
    {
        Magic = Magic,
        Version = Version,
        Kind = kind,
        PointerId = code,
        Flags = flags,
        Time = (uint)Environment.TickCount64,
    };

    private enum Route
    {
        Secure,
        Helper,
        Here,
    }
}
