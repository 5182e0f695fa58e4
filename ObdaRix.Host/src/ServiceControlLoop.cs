using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Host;

/// <summary>Why the service ends: stopped through the Service Control Manager, or Windows shuts down.</summary>
internal enum ServiceEnd
{
    Stop,
    Shutdown,
}

/// <summary>
/// The Host's life as a Windows service, through the Service Control Manager: it reports the service
/// running, hands a stop or a shutdown to the caller's goodbye before it reports the service stopped,
/// passes a wake from sleep on, and follows the console session (sign-in, sign-out, lock, unlock, a
/// session taking the console) and the console's screens going dark or lighting up.
/// </summary>
internal sealed unsafe partial class ServiceControlLoop : IConsoleSessions
{
    private const string Category = "host";

    /// <summary>
    /// What the service asks of the Service Control Manager while it says goodbye: more than the ten
    /// seconds the goodbyes are bounded by, so the manager never gives up on a stop that keeps its word.
    /// </summary>
    private static readonly TimeSpan StopWaitHint = TimeSpan.FromSeconds(15);

    // ServiceMain and the control handler are called by Windows without this instance.
    private static ServiceControlLoop? running;

    private readonly string name;
    private readonly Func<ConsoleFacts> readConsole;
    private readonly IClock clock;
    private readonly ILog log;
    private readonly Lock gate = new();
    private readonly List<Action<ConsoleState>> watchers = [];
    private readonly ManualResetEventSlim ended = new();

    private Action<ServiceEnd> ending = _ => { };
    private Action didWake = () => { };
    private ServiceEnd end;
    private nint status;
    private uint checkPoint;
    private bool succeeded;
    // Read under gate: the console's screens, and the user last seen on it.
    private bool isDisplayOff;
    private ConsoleUser? user;
    private DateTimeOffset userLogon;

    public ServiceControlLoop(string name, Func<ConsoleFacts> readConsole, IClock clock, ILog log)
    {
        this.name = name;
        this.readConsole = readConsole;
        this.clock = clock;
        this.log = log;
    }

    /// <summary>
    /// Runs the service until it is stopped, on the calling thread; false when the Service Control
    /// Manager did not take the process, or the goodbye failed.
    /// </summary>
    public bool Run(Action<ServiceEnd> ending, Action didWake)
    {
        this.ending = ending;
        this.didWake = didWake;
        running = this;
        var serviceName = Marshal.StringToHGlobalUni(name);
        try
        {
            var table = stackalloc ServiceTableEntry[2];
            table[0] = new ServiceTableEntry { ServiceName = (char*)serviceName, ServiceProc = &ServiceMain };
            table[1] = default;
            // Returns once the service has reported itself stopped.
            if (!StartServiceCtrlDispatcher(table))
            {
                log.Write(LogLevel.Error, Category, $"The Service Control Manager did not take the Host (error {Marshal.GetLastPInvokeError()}); it runs only as the {name} service");
                return false;
            }

            return succeeded;
        }
        finally
        {
            running = null;
            Marshal.FreeHGlobal(serviceName);
        }
    }

    public IDisposable Watch(Action<ConsoleState> changed)
    {
        lock (gate)
        {
            watchers.Add(changed);
            changed(Read());
        }

        return new Watching(this, changed);
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static void ServiceMain(uint argumentCount, char** arguments) => running?.Serve();

    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static uint OnControl(uint control, uint eventType, nint eventData, nint context)
        => running is { } loop ? loop.Control(control, eventType, eventData) : ErrorCallNotImplemented;

    private void Serve()
    {
        status = RegisterServiceCtrlHandlerEx(name, &OnControl, 0);
        if (status == 0)
        {
            log.Write(LogLevel.Error, Category, $"The service's control handler could not be registered (error {Marshal.GetLastPInvokeError()})");
            return;
        }

        Report(ServiceRunning);
        log.Write(LogLevel.Info, Category, $"The {name} service runs");

        var displayState = RegisterPowerSettingNotification(status, in ConsoleDisplayState, DeviceNotifyServiceHandle);
        if (displayState == 0)
            log.Write(LogLevel.Warning, Category, $"The console's screens going dark are not followed (error {Marshal.GetLastPInvokeError()})");

        ended.Wait();
        Report(ServiceStopPending, StopWaitHint);
        log.Write(LogLevel.Info, Category, end == ServiceEnd.Shutdown ? "Windows shuts down" : "The service stops");
        try
        {
            ending(end);
            succeeded = true;
        }
        catch (Exception failure)
        {
            log.Write(LogLevel.Error, Category, $"The goodbye failed: {failure}");
        }
        finally
        {
            if (displayState != 0)
                UnregisterPowerSettingNotification(displayState);
            Report(ServiceStopped);
        }
    }

    // On the dispatcher thread: every control returns at once, the goodbye runs on ServiceMain's.
    private uint Control(uint control, uint eventType, nint eventData)
    {
        try
        {
            switch (control)
            {
                case ControlStop:
                    End(ServiceEnd.Stop);
                    return NoError;
                case ControlShutdown:
                    End(ServiceEnd.Shutdown);
                    return NoError;
                case ControlInterrogate:
                    return NoError;
                case ControlPowerEvent:
                    if (eventType == PowerResumeAutomatic)
                        didWake();
                    else if (eventType == PowerSettingChange && eventData != 0)
                        DisplayStateChanged((PowerBroadcastSetting*)eventData);
                    return NoError;
                case ControlSessionChange:
                    Tell();
                    return NoError;
                default:
                    return ErrorCallNotImplemented;
            }
        }
        catch (Exception failure)
        {
            log.Write(LogLevel.Error, Category, $"A service control ({control}) failed: {failure.Message}");
            return NoError;
        }
    }

    private void End(ServiceEnd reason)
    {
        lock (gate)
        {
            // The first end counts; a shutdown after a stop finds the goodbye already under way.
            if (ended.IsSet)
                return;
            end = reason;
            ended.Set();
        }
    }

    private void DisplayStateChanged(PowerBroadcastSetting* setting)
    {
        if (setting->PowerSetting != ConsoleDisplayState || setting->DataLength < sizeof(uint))
            return;

        // 0 off, 1 on, 2 dimmed: a dimmed screen still shows.
        var isOff = *(uint*)&setting->Data == 0;
        lock (gate)
        {
            if (isOff == isDisplayOff)
                return;
            isDisplayOff = isOff;
        }

        Tell();
    }

    // Every watcher hears the console as it is now, in the order the changes came.
    private void Tell()
    {
        lock (gate)
        {
            var state = Read();
            foreach (var watcher in watchers.ToList())
                watcher(state);
        }
    }

    // Under gate. The user keeps one ConsoleUser for as long as the same logon holds the console, so
    // the console compares equal from one change to the next.
    private ConsoleState Read()
    {
        ConsoleFacts facts;
        try
        {
            facts = readConsole();
        }
        catch (Exception failure)
        {
            log.Write(LogLevel.Warning, Category, $"The console could not be read: {failure.Message}");
            return ConsoleState.Locked with { IsDisplayOff = isDisplayOff };
        }

        if (string.IsNullOrEmpty(facts.UserSid))
        {
            user = null;
        }
        else if (user?.Sid != facts.UserSid || userLogon != facts.LogonTime)
        {
            // The logon's wall-clock time, carried onto the monotonic clock.
            userLogon = facts.LogonTime;
            user = new ConsoleUser(facts.UserSid, clock.Now - (clock.WallNow - facts.LogonTime));
        }

        // The Host is on no console of its own, so the console is never elsewhere for it.
        return new ConsoleState(facts.IsLocked, IsElsewhere: false, isDisplayOff, (int?)facts.Session, user);
    }

    private void Report(uint state, TimeSpan waitHint = default)
    {
        var report = new ServiceStatus
        {
            ServiceType = ServiceWin32OwnProcess,
            CurrentState = state,
            ControlsAccepted = state == ServiceRunning
                ? AcceptStop | AcceptShutdown | AcceptPowerEvent | AcceptSessionChange
                : 0,
            Win32ExitCode = NoError,
            CheckPoint = state is ServiceRunning or ServiceStopped ? 0 : ++checkPoint,
            WaitHint = (uint)waitHint.TotalMilliseconds,
        };
        if (!SetServiceStatus(status, ref report))
            log.Write(LogLevel.Warning, Category, $"The service state {state} could not be reported (error {Marshal.GetLastPInvokeError()})");
    }

    private sealed class Watching(ServiceControlLoop loop, Action<ConsoleState> changed) : IDisposable
    {
        public void Dispose()
        {
            lock (loop.gate)
                loop.watchers.Remove(changed);
        }
    }

    // winsvc.h, winerror.h, winuser.h
    private const uint NoError = 0;
    private const uint ErrorCallNotImplemented = 120;
    private const uint ServiceWin32OwnProcess = 0x10;
    private const uint ServiceStopped = 1;
    private const uint ServiceStopPending = 3;
    private const uint ServiceRunning = 4;
    private const uint AcceptStop = 0x1;
    private const uint AcceptShutdown = 0x4;
    private const uint AcceptPowerEvent = 0x40;
    private const uint AcceptSessionChange = 0x80;
    private const uint ControlStop = 1;
    private const uint ControlInterrogate = 4;
    private const uint ControlShutdown = 5;
    private const uint ControlPowerEvent = 0x0D;
    private const uint ControlSessionChange = 0x0E;
    private const uint PowerResumeAutomatic = 0x12;
    private const uint PowerSettingChange = 0x8013;
    private const uint DeviceNotifyServiceHandle = 1;

    /// <summary>GUID_CONSOLE_DISPLAY_STATE: the console's screens off, on or dimmed.</summary>
    private static readonly Guid ConsoleDisplayState = new(0x6FE69556, 0x704A, 0x47A0, 0x8F, 0x24, 0xC2, 0x8D, 0x93, 0x6F, 0xDA, 0x47);

    /// <summary>SERVICE_TABLE_ENTRYW.</summary>
    private struct ServiceTableEntry
    {
        public char* ServiceName;
        public delegate* unmanaged[Stdcall]<uint, char**, void> ServiceProc;
    }

    /// <summary>SERVICE_STATUS.</summary>
    private struct ServiceStatus
    {
        public uint ServiceType;
        public uint CurrentState;
        public uint ControlsAccepted;
        public uint Win32ExitCode;
        public uint ServiceSpecificExitCode;
        public uint CheckPoint;
        public uint WaitHint;
    }

    /// <summary>POWERBROADCAST_SETTING: the setting's GUID, then DataLength bytes of its value.</summary>
    private struct PowerBroadcastSetting
    {
        public Guid PowerSetting;
        public uint DataLength;
        public byte Data;
    }

    [LibraryImport("advapi32.dll", EntryPoint = "StartServiceCtrlDispatcherW", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool StartServiceCtrlDispatcher(ServiceTableEntry* serviceStartTable);

    [LibraryImport("advapi32.dll", EntryPoint = "RegisterServiceCtrlHandlerExW", SetLastError = true, StringMarshalling = StringMarshalling.Utf16)]
    private static partial nint RegisterServiceCtrlHandlerEx(string serviceName,
        delegate* unmanaged[Stdcall]<uint, uint, nint, nint, uint> handlerProc, nint context);

    [LibraryImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool SetServiceStatus(nint serviceStatus, ref ServiceStatus status);

    [LibraryImport("user32.dll", SetLastError = true)]
    private static partial nint RegisterPowerSettingNotification(nint recipient, in Guid powerSettingGuid, uint flags);

    [LibraryImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool UnregisterPowerSettingNotification(nint handle);
}
