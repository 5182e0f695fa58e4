using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Principal;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.App;

/// <summary>
/// Tells its caller what this PC's console shows: whether this session is locked, whether another
/// session holds the console, and whether the console's screens are off. Told once at start and on
/// every change.
/// </summary>
/// <remarks>
/// Lock, unlock and the console moving between sessions arrive as WM_WTSSESSION_CHANGE, the screens
/// going off as the GUID_CONSOLE_DISPLAY_STATE power setting, both at a hidden window that a thread
/// of its own pumps. Dispose closes the window, which ends the thread.
/// </remarks>
internal sealed unsafe partial class ConsoleNotifications : IDisposable
{
    /// <summary>WM_CLOSE, WM_WTSSESSION_CHANGE and WM_POWERBROADCAST.</summary>
    private const uint CloseMessage = 0x0010, SessionChangeMessage = 0x02B1, PowerBroadcastMessage = 0x0218;

    /// <summary>WTS_SESSION_LOCK and WTS_SESSION_UNLOCK.</summary>
    private const nuint SessionLock = 0x7, SessionUnlock = 0x8;

    /// <summary>PBT_POWERSETTINGCHANGE.</summary>
    private const nuint PowerSettingChange = 0x8013;

    /// <summary>NOTIFY_FOR_THIS_SESSION, and DEVICE_NOTIFY_WINDOW_HANDLE.</summary>
    private const uint ThisSession = 0, WindowRecipient = 0;

    /// <summary>WTSSessionInfoEx, and WTS_SESSIONSTATE_LOCK in WTSINFOEX_LEVEL1_W.SessionFlags.</summary>
    private const int SessionInfoEx = 25, SessionStateLock = 0;

    /// <summary>WTSGetActiveConsoleSessionId's answer while no session is attached to the console.</summary>
    private const uint NoSession = 0xFFFFFFFF;

    /// <summary>GWLP_USERDATA.</summary>
    private const int UserDataIndex = -21;

    private const string WindowClassName = "ObdaRix.Console";

    /// <summary>GUID_CONSOLE_DISPLAY_STATE: 0 off, 1 on, 2 dimmed.</summary>
    private static readonly Guid ConsoleDisplayState = new("6FE69556-704A-47A0-8F24-C28D936FDA47");

    private static readonly TimeSpan StopLimit = TimeSpan.FromSeconds(2);
    private static readonly Lazy<bool> IsClassRegistered = new(() => HiddenWindow.Register(WindowClassName, &OnWindowMessage));

    private readonly Action<ConsoleState> changed;
    private readonly IClock clock;
    private readonly ILog log;
    private readonly uint ownSession = (uint)Process.GetCurrentProcess().SessionId;
    private readonly string? ownSid = WindowsIdentity.GetCurrent().User?.Value;
    private readonly Thread watch;
    private readonly ManualResetEventSlim windowSettled = new(false);
    private GCHandle<ConsoleNotifications> self;
    private nint window;

    // Touched only on the watching thread once it runs.
    private bool isLocked;
    private bool isDisplayOff;
    private MonotonicInstant? onConsoleSince;
    private ConsoleState? told;

    public ConsoleNotifications(Action<ConsoleState> changed, IClock clock, ILog log)
    {
        this.changed = changed;
        this.clock = clock;
        this.log = log;
        isLocked = IsSessionLocked(ownSession);
        self = new GCHandle<ConsoleNotifications>(this);
        watch = new Thread(Watch) { IsBackground = true, Name = "ObdaRix console" };
        watch.Start();
    }

    public void Dispose()
    {
        if (!self.IsAllocated)
        {
            return;
        }

        // The window's WM_CLOSE takes down both registrations and ends the pump.
        if (windowSettled.Wait(StopLimit)
            && Volatile.Read(in window) is not 0 and var open
            && WindowApi.PostMessage(open, CloseMessage, 0, 0))
        {
            watch.Join(StopLimit);
        }

        windowSettled.Dispose();
        self.Dispose();
    }

    private void Watch()
    {
        var made = IsClassRegistered.Value ? HiddenWindow.Create(WindowClassName) : 0;
        if (made is 0)
        {
            windowSettled.Set();
            log.Write(LogLevel.Warning, "console", $"The console window could not be made (error {Marshal.GetLastPInvokeError()}); locks and sessions are not followed");

            return;
        }

        WindowApi.SetWindowLongPtr(made, UserDataIndex, GCHandle<ConsoleNotifications>.ToIntPtr(self));
        if (!WTSRegisterSessionNotification(made, ThisSession))
        {
            log.Write(LogLevel.Warning, "console", $"Locks and sessions are not reported (error {Marshal.GetLastPInvokeError()})");
        }

        var display = ConsoleDisplayState;
        var displayWatch = RegisterPowerSettingNotification(made, &display, WindowRecipient);
        Volatile.Write(ref window, made);
        windowSettled.Set();

        // The first state, before any change arrives.
        Tell();
        HiddenWindow.Pump();

        if (displayWatch is not 0)
        {
            UnregisterPowerSettingNotification(displayWatch);
        }
    }

    /// <summary>Tells the state as it is now, unless it was told already.</summary>
    private void Tell()
    {
        var console = WTSGetActiveConsoleSessionId();
        var isHere = console == ownSession;
        // The time this session came to the console, kept while it stays there.
        onConsoleSince = isHere ? onConsoleSince ?? clock.Now : null;
        var state = new ConsoleState(
            isLocked,
            IsElsewhere: !isHere,
            isDisplayOff,
            console == NoSession ? null : (int)console,
            isHere && ownSid is not null && onConsoleSince is { } since ? new ConsoleUser(ownSid, since) : null);
        if (state == told)
        {
            return;
        }

        told = state;
        changed(state);
    }

    private void SessionChanged(nuint change)
    {
        if (change == SessionLock)
        {
            isLocked = true;
        }
        else if (change == SessionUnlock)
        {
            isLocked = false;
        }

        // Any other change (the console connected or disconnected, a session logged on or off)
        // can move the console between sessions, which Tell reads afresh.
        Tell();
    }

    private void PowerSettingChanged(PowerBroadcastSetting* setting)
    {
        if (setting->PowerSetting != ConsoleDisplayState || setting->DataLength < sizeof(uint))
        {
            return;
        }

        // Dimmed screens still show a picture.
        isDisplayOff = *(uint*)&setting->Data == 0;
        Tell();
    }

    /// <summary>Read once at start; afterwards the lock and unlock notifications keep it.</summary>
    private static bool IsSessionLocked(uint session)
    {
        if (!WTSQuerySessionInformation(0, session, SessionInfoEx, out var buffer, out var bytes))
        {
            return false;
        }

        try
        {
            // WTSINFOEXW: Level, then WTSINFOEX_LEVEL1_W at offset 8 (it holds LARGE_INTEGERs): SessionId
            // at 8, SessionState at 12 and SessionFlags, which tells the lock, at 16.
            return bytes >= 20 && Marshal.ReadInt32(buffer, 16) == SessionStateLock;
        }
        finally
        {
            WTSFreeMemory(buffer);
        }
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static nint OnWindowMessage(nint window, uint message, nuint wParam, nint lParam)
    {
        var receiver = WindowApi.GetWindowLongPtr(window, UserDataIndex);
        switch (message)
        {
            case CloseMessage:
                WTSUnRegisterSessionNotification(window);
                WindowApi.SetWindowLongPtr(window, UserDataIndex, 0);
                WindowApi.DestroyWindow(window);
                WindowApi.PostQuitMessage(0);

                return 0;

            case SessionChangeMessage when receiver is not 0:
                GCHandle<ConsoleNotifications>.FromIntPtr(receiver).Target.SessionChanged(wParam);

                return 0;

            case PowerBroadcastMessage when receiver is not 0 && wParam == PowerSettingChange:
                GCHandle<ConsoleNotifications>.FromIntPtr(receiver).Target.PowerSettingChanged((PowerBroadcastSetting*)lParam);

                return 1;

            default:
                return HiddenWindow.DefWindowProc(window, message, wParam, lParam);
        }
    }

    /// <summary>POWERBROADCAST_SETTING: the setting, the length of its data, then the data.</summary>
    private struct PowerBroadcastSetting
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }

    [LibraryImport("wtsapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool WTSRegisterSessionNotification(nint window, uint flags);

    [LibraryImport("wtsapi32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool WTSUnRegisterSessionNotification(nint window);

    [LibraryImport("wtsapi32.dll", EntryPoint = "WTSQuerySessionInformationW")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool WTSQuerySessionInformation(nint server, uint sessionId, int infoClass, out nint buffer, out uint bytesReturned);

    [LibraryImport("wtsapi32.dll")]
    private static partial void WTSFreeMemory(nint memory);

    [LibraryImport("kernel32.dll")]
    private static partial uint WTSGetActiveConsoleSessionId();

    [LibraryImport("user32.dll")]
    private static partial nint RegisterPowerSettingNotification(nint recipient, Guid* powerSettingGuid, uint flags);

    [LibraryImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool UnregisterPowerSettingNotification(nint handle);
}
